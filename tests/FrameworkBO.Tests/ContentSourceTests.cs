/*
 * Tests, through xUnit facts, the XML sections that content sources build for appointments,
 * attachments, providers, patients, cases, care plans, results tracking, assessment forms, custom
 * case, patient and visit forms, and statements. The tests also check how those sources navigate
 * from a parent record to their rows. Most facts first build chart data in one ObjectContext and
 * save it. They then call Run, which takes the CompositionRoot rather than that context and
 * returns the section, and assert on its elements and attributes. Some facts work on a source
 * directly: Lookup gives it, Navigate lists the uids it would produce for a parent, and Load
 * followed by Save gives the section text, which is empty when nothing is found. The private New
 * helpers at the end create unsaved entities through their factories, so the caller saves;
 * NewCustomVisit is the one helper that saves its own data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ApplicationServer;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.DataFormatter;
using Neo.Core;
using Xunit;
using static FrameworkBO.Tests.ChartData;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// Content sources as the template interpreter calls them: the ListDataFormatter row of the
    /// provider name gives the class, TypeResolver makes it, Load + Save give the section's XML.
    /// </summary>
    public class ContentSourceTests
    {
        #region Jobs

        /// <summary>
        /// Builds one appointment with its whole web of related rows, saves it, then reads the
        /// Appointment section and checks one value taken from each related record.
        /// </summary>
        [Fact]
        public void AppointmentSectionHoldsSiteProvidersPatientAndCase()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid appointmentUid;
                using (ObjectContext c = Context(root))
                {
                    // NewAppointment gives the patient one referring provider and the appointment
                    // a different one, which is what lets the final assertion show which of the
                    // two the section writes.
                    Appointment appointment = NewAppointment(c);
                    appointmentUid = appointment.AppointmentUid;
                    // Run is given the root and not this context, so the data must be saved here
                    // before the section is read.
                    c.SaveChanges();
                }

                // The field list names three last-name fields, and they come out as elements of
                // the same names. The other elements asserted below are not in the list, yet they
                // are written too.
                XElement section = Run(root, "Appointment", appointmentUid,
                    "<Field Name=\"ReferredByProviderLastName\"/><Field Name=\"AppointmentProviderLastName\"/><Field Name=\"PatientLastName\"/>");

                Assert.Equal(appointmentUid.ToString(), (string)section.Attribute("AppointmentUid"));
                Assert.Equal("Confirmed", Value(section, "AppointmentStatus"));
                Assert.Equal("Follow-up", Value(section, "AppointmentType"));
                Assert.Equal("AUTH-1", Value(section, "AppointmentAuthorizationCode"));
                Assert.Equal("Knee pain", Value(section, "AppointmentReason"));
                Assert.Equal("2024-03-05", Value(section, "AppointmentStartDate"));
                // The element's text is the date alone, while its DateTime attribute carries the
                // date and the time of StartDateTime in month/day/year 12-hour form.
                Assert.Equal("03/05/2024 10:30 AM", (string)section.Element("AppointmentStartDate").Attribute("DateTime"));
                Assert.Equal("2024-02-20", Value(section, "AppointmentReferringDate"));
                Assert.Equal("EXT-9", Value(section, "AppointmentExternalID"));
                Assert.Equal("555-0199", Value(section, "AppointmentCellPhone"));
                Assert.Equal("Main Street Clinic", Value(section, "AppointmentSiteName"));
                Assert.Equal("Springfield", Value(section, "AppointmentSiteAddressCity"));
                Assert.Equal("555-0100", Value(section, "AppointmentSiteMainPhone"));
                Assert.Equal("555-0101", Value(section, "AppointmentSiteFaxPhone"));
                // AllPhone joins the site's two phones, each after the type name given to NewPhone
                // and a colon, in Phone1 then Phone2 order.
                Assert.Equal("Office: 555-0100 Fax: 555-0101", Value(section, "AppointmentSiteAllPhone"));
                Assert.Equal("House", Value(section, "AppointmentProviderLastName"));
                Assert.Equal("Doe", Value(section, "PatientLastName"));
                Assert.Equal("Knee injury", Value(section, "CaseName"));
                // Only the appointment's referring provider is written, not the patient's own.
                Assert.Equal(new[] { "Wilson" }, section.Elements("ReferredByProviderLastName").Select(e => e.Value).ToArray());
            }
        }

        /// <summary>
        /// Runs the Attachment source on the group uid and checks the texts it composes from the
        /// type, group, notes, file details and thumbnail.
        /// </summary>
        [Fact]
        public void AttachmentSectionDescribesTheGroupAndItsThumbnail()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid groupUid;
                Guid attachmentUid;
                using (ObjectContext c = Context(root))
                {
                    Attachment attachment = NewAttachment(c, NewPerson(c, "Jane", "Doe").PersonUid, "Lab Report", "CBC");
                    groupUid = attachment.AttachmentGroupUid;
                    attachmentUid = attachment.AttachmentUid;
                    c.SaveChanges();
                }

                // The section starts here from the group uid; the navigation fact further down
                // starts it from an attachment uid instead.
                XElement section = Run(root, "Attachment", groupUid);

                Assert.Equal(groupUid.ToString(), Value(section, "AttachmentGroupUid"));
                // The group name is the type name, a spaced hyphen, then the group's own name,
                // both set in NewAttachment.
                Assert.Equal("Lab Report - CBC", Value(section, "AttachmentGroupName"));
                Assert.Equal(attachmentUid.ToString(), Value(section, "AttachmentUid"));
                Assert.Equal("AddIn", Value(section, "AttachmentType"));
                // Description chains the type name, the group name and the group notes, with two
                // spaces before each label.
                Assert.Equal("Lab Report  In Group: CBC  Notes: fasting", Value(section, "AttachmentDescription"));
                // The file name and extension are joined, then AttachmentContentSize follows, 2048
                // here, each value after a label and two spaces.
                Assert.Equal("Original file:  cbc.pdf  Size:  2048", Value(section, "AttachmentTechnicalDescription"));
                Assert.Equal("Attachment is not approved.", Value(section, "AttachmentApprovalStatus"));
                XElement thumbnail = section.Element("AttachmentThumbnail");
                // Thumbnail bytes come out as comma-separated decimal numbers flagged Encoded. The
                // provider signature, by contrast, is written in Base64.
                Assert.Equal("1,2,255", thumbnail.Value);
                Assert.Equal("true", (string)thumbnail.Attribute("Encoded"));
                // AttachmentContent names the group's attachment by uid in its AttachmentUids
                // attribute.
                Assert.Equal(attachmentUid.ToString(), (string)section.Element("AttachmentContent").Attribute("AttachmentUids"));
            }
        }

        /// <summary>
        /// Fills every part of a provider that the section reads from: person names and contact
        /// rows, specialty, default site, two claim identifiers and two signatures.
        /// </summary>
        [Fact]
        public void ProviderSectionHoldsNamesIdentifiersAndThePermanentSignature()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                Guid permanentUid;
                using (ObjectContext c = Context(root))
                {
                    Provider provider = NewProvider(c, "Gregory", "House");
                    Person person = provider.Person;
                    person.MiddleName = "Stephen";
                    person.Prefix = "Dr.";
                    person.Email1 = "house@ppth.org";
                    person.Address1Uid = NewAddress(c, "Princeton").AddressUid;
                    person.Phone1Uid = NewPhone(c, "Office", "555-0300").PhoneUid;
                    person.Phone2Uid = NewPhone(c, "Fax", "555-0301").PhoneUid;
                    provider.Notes = "Diagnostics";
                    ListSpecialty specialty = new ListSpecialtyFactory(c).CreateObject();
                    specialty.Name = "Nephrology";
                    provider.SpecialtyUid = specialty.SpecialtyUid;
                    ListServiceSite site = new ListServiceSiteFactory(c).CreateObject();
                    site.FormalName = "Princeton Plainsboro";
                    provider.DefaultServiceSiteUid = site.ServiceSiteUid;
                    // The NPI and DEA identifiers are claim format values told apart only by their
                    // SystemGuid type uid. They surface as ProviderIdentifierNPI and ProviderDEA.
                    NewClaimFormatValue(c, provider, SystemGuid.NPIClaimFormatValueTypeUid, "1234567893");
                    NewClaimFormatValue(c, provider, SystemGuid.DEAClaimFormatValueTypeUid, "AB1234563");
                    // The permanent signature is the older of the two. The signature check below
                    // therefore cannot pass by just taking the newest row.
                    permanentUid = NewSignature(c, provider, true, new DateTime(2023, 1, 1), new byte[] { 9, 9, 9 }).ProviderSignatureUid;
                    NewSignature(c, provider, false, new DateTime(2024, 1, 1), new byte[] { 1, 2, 3, 4 });
                    providerUid = provider.PersonUid;
                    c.SaveChanges();
                }

                // The signature field is asked for here. Without it the element is left out, as
                // the fact about signatures written only on request shows.
                XElement section = Run(root, "Provider", providerUid, "<Field Name=\"ProviderPermanentSignature\"/>");

                Assert.Equal(providerUid.ToString(), (string)section.Attribute("ProviderUid"));
                // The full name is first, middle, last; the middle initial is the first letter of
                // MiddleName and the title comes from Prefix.
                Assert.Equal("Gregory Stephen House", Value(section, "ProviderFullName"));
                Assert.Equal("House, Gregory", Value(section, "ProviderLastCommaFirstName"));
                Assert.Equal("S", Value(section, "ProviderMiddleInitial"));
                Assert.Equal("Dr.", Value(section, "ProviderTitle"));
                Assert.Equal("Princeton", Value(section, "ProviderPrimaryAddressCity"));
                Assert.Equal("555-0300", Value(section, "ProviderOfficePhone"));
                Assert.Equal("555-0301", Value(section, "ProviderFaxPhone"));
                // The main phone repeats the Phone1 number, which is also the office phone in this
                // data.
                Assert.Equal("555-0300", Value(section, "ProviderMainPhone"));
                Assert.Equal("house@ppth.org", Value(section, "ProviderPrimaryEmail"));
                Assert.Equal("Diagnostics", Value(section, "ProviderNotes"));
                // Specialty is the specialty row's Name, and the practice name is the FormalName
                // of the default service site.
                Assert.Equal("Nephrology", Value(section, "ProviderSpecialty"));
                Assert.Equal("Princeton Plainsboro", Value(section, "ProviderPracticeName"));
                Assert.Equal("1234567893", Value(section, "ProviderIdentifierNPI"));
                Assert.Equal("AB1234563", Value(section, "ProviderDEA"));
                // The newest permanent signature wins over a newer signature that is not permanent.
                XElement signature = section.Element("ProviderPermanentSignature");
                Assert.Equal(Convert.ToBase64String(new byte[] { 9, 9, 9 }), signature.Value);
                Assert.Equal(permanentUid.ToString(), (string)signature.Attribute("Uid"));
                Assert.Equal("bitmap", (string)signature.Attribute("Format"));
                // Length is the signature's byte count, three here, matching the Base64 text
                // above.
                Assert.Equal("3", (string)signature.Attribute("Length"));
            }
        }

        /// <summary>
        /// Checks patient demographics and both provider links: ProviderUid gives the primary
        /// provider and ReferredByProviderUid the referring one.
        /// </summary>
        [Fact]
        public void PatientSectionHoldsDemographicsAndProviders()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                using (ObjectContext c = Context(root))
                {
                    Patient patient = NewPatient(c, "Jane", "Doe");
                    patient.MedicalRecordNumber = "MRN-1";
                    patient.Person.Birthdate = (NeoDate)new DateTime(1980, 2, 1);
                    patient.Person.Address1Uid = NewAddress(c, "Springfield").AddressUid;
                    patient.Person.Phone1Uid = NewPhone(c, "Home", "555-0400").PhoneUid;
                    patient.ProviderUid = NewProvider(c, "Gregory", "House").PersonUid;
                    patient.ReferredByProviderUid = NewProvider(c, "Lisa", "Cuddy").PersonUid;
                    patientUid = patient.PersonUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Patient", patientUid,
                    "<Field Name=\"PatientLastName\"/><Field Name=\"PrimaryProviderLastName\"/><Field Name=\"ReferredByProviderLastName\"/>");

                Assert.Equal(patientUid.ToString(), (string)section.Attribute("PatientUid"));
                Assert.Equal("Jane", Value(section, "PatientFirstName"));
                Assert.Equal("Doe, Jane", Value(section, "PatientLastCommaFirstName"));
                // Dates in sections are written as year-month-day, as the birthdate shows.
                Assert.Equal("1980-02-01", Value(section, "PatientBirthdate"));
                Assert.Equal("MRN-1", Value(section, "PatientMedicalRecordNumber"));
                // The zip is the fixed value that NewAddress writes into every address.
                Assert.Equal("62701", Value(section, "PatientPrimaryAddressZip"));
                Assert.Equal("555-0400", Value(section, "PatientHomePhone"));
                Assert.Equal("House", Value(section, "PrimaryProviderLastName"));
                Assert.Equal("Cuddy", Value(section, "ReferredByProviderLastName"));
            }
        }

        /// <summary>
        /// Checks the case fields, and that CaseModules lists the layout name of each module data
        /// row of the case.
        /// </summary>
        [Fact]
        public void CaseSectionHoldsTheCaseAndItsModuleForms()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid caseUid;
                using (ObjectContext c = Context(root))
                {
                    PatientCase patientCase = NewCase(c, NewPatient(c, "Jane", "Doe").PersonUid);
                    ListFormLayout layout = NewLayout(c, "Knee Exam", null);
                    // Module data points at its layout through CaseTypeModuleUid. To be listed it
                    // needs neither a documenter (Guid.Empty here) nor any rows.
                    NewModuleData(c, patientCase, layout, Guid.Empty, "<CaseData/>");
                    caseUid = patientCase.PatientCaseUid;
                    c.SaveChanges();
                }

                // Run is called without a field list, yet the case fields asserted below are
                // written.
                XElement section = Run(root, "Case", caseUid);

                Assert.Equal(caseUid.ToString(), (string)section.Attribute("PatientCaseUid"));
                Assert.Equal("C-17", Value(section, "CaseNumber"));
                Assert.Equal("Knee injury", Value(section, "CaseName"));
                Assert.Equal("2024-01-15", Value(section, "CaseStartDate"));
                Assert.Equal("AUTH-7", Value(section, "CaseAuthorizationCode"));
                Assert.Equal(new[] { "Knee Exam" }, Items(section.Element("CaseModules")));
            }
        }

        /// <summary>
        /// Checks that a care plan run from a visit reports the patient's programs and the care
        /// minutes of the visit's month, up to the visit date.
        /// </summary>
        [Fact]
        public void CarePlanSectionHoldsProgramsAndTheMonthsCareTime()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                using (ObjectContext c = Context(root))
                {
                    Patient patient = NewPatient(c, "Jane", "Doe");
                    ListPatientProgram program = new ListPatientProgramFactory(c).CreateObject();
                    program.Name = "Diabetes Care";
                    // The enrolment row is what ties the program to the patient; the program row
                    // alone would not name the patient.
                    RelPatientProgram enrolment = new RelPatientProgramFactory(c).CreateObject();
                    enrolment.PatientUid = patient.PersonUid;
                    enrolment.PatientProgramUid = program.PatientProgramUid;
                    Provider provider = NewProvider(c, "Gregory", "House");
                    NewCareLog(c, patient, provider, new DateTime(2024, 5, 3), 20);
                    NewCareLog(c, patient, provider, new DateTime(2024, 5, 18), 15);
                    NewCareLog(c, patient, provider, new DateTime(2024, 4, 28), 30);
                    NewCareLog(c, patient, provider, new DateTime(2024, 5, 25), 10);
                    Visit visit = new VisitFactory(c).CreateObject();
                    visit.PatientUid = patient.PersonUid;
                    visit.VisitDate = (NeoDate)new DateTime(2024, 5, 20);
                    visitUid = visit.VisitUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Patient Care Plan", visitUid);

                // AsOfDate is the visit date, the cut-off for the counted care minutes.
                Assert.Equal("2024-05-20", (string)section.Attribute("AsOfDate"));
                Assert.Equal(new[] { "Diabetes Care" }, Items(section.Element("CarePlanPrograms")));
                // May 3 and May 18: the April entry is another month, May 25 comes after the visit.
                Assert.Equal("35", Value(section, "CareManagementMinutes"));
                List<XElement> rows = section.Element("CareManagementLog").Element("Table").Elements("Row").ToList();
                // The log table keeps only the two counted entries (20 and 15 minutes, summing to
                // 35). Each row has the date in its first column as month/day/year and the
                // provider's full name in its last.
                Assert.Equal(new[] { "05/03/2024", "05/18/2024" }, rows.Select(r => r.Elements("Column").First().Value).ToArray());
                Assert.Equal("Gregory House", rows[0].Elements("Column").Last().Value);
            }
        }

        /// <summary>
        /// Fills an order with an observation, a laboratory, a flag, an approver, two values and a
        /// linked attachment group. It then checks the section's fields and its observation table.
        /// </summary>
        [Fact]
        public void ResultsTrackingSectionHoldsTheOrderProvidersAttachmentAndValues()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid orderUid;
                using (ObjectContext c = Context(root))
                {
                    Patient patient = NewPatient(c, "Jane", "Doe");
                    ObservationOrder order = NewOrder(c, patient.PersonUid, NewProvider(c, "Gregory", "House").PersonUid, new DateTime(2024, 3, 2));
                    ListObservation observation = new ListObservationFactory(c).CreateObject();
                    observation.Name = "CBC";
                    order.ObservationUid = observation.ObservationUid;
                    ListLaboratory laboratory = new ListLaboratoryFactory(c).CreateObject();
                    laboratory.Name = "Quest";
                    order.LaboratoryUid = laboratory.LaboratoryUid;
                    order.AbnormalFlagCode = "H";
                    order.ApproveProviderUid = NewProvider(c, "James", "Wilson").PersonUid;
                    order.ApproveDate = new DateTime(2024, 3, 4);
                    // Values are added out of display order, and the section lists the value with
                    // display order 1 first.
                    NewValue(c, order, 2, "RBC", "4.8", null);
                    NewValue(c, order, 1, "WBC", "12.1", "h");
                    Attachment attachment = NewAttachment(c, patient.PersonUid, "Lab Report", "CBC scan");
                    RelAttachmentGroup link = new RelAttachmentGroupFactory(c).CreateObject();
                    link.AttachmentGroupUid = attachment.AttachmentGroupUid;
                    link.ObservationOrderUid = order.ObservationOrderUid;
                    // The link's LastModifiedDate feeds ResultsLinkedDate, ApproveDate feeds
                    // ApprovedDate, and the result time from NewOrder feeds ResultedDate.
                    link.LastModifiedDate = new DateTime(2024, 3, 3);
                    orderUid = order.ObservationOrderUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Results Tracking", orderUid, "<Field Name=\"OrderingProviderLastName\"/>");

                Assert.Equal("CBC", Value(section, "Description"));
                Assert.Equal("Quest", Value(section, "Laboratory"));
                // The order's flag code H reads as High Abnormal.
                Assert.Equal("High Abnormal", Value(section, "ResultsRating"));
                Assert.Equal("2024-03-02", Value(section, "ResultedDate"));
                Assert.Equal("2024-03-04", Value(section, "ApprovedDate"));
                Assert.Equal("2024-03-03", Value(section, "ResultsLinkedDate"));
                Assert.Equal("House", Value(section, "OrderingProviderLastName"));
                Assert.Equal("Wilson", Value(section, "ApprovingProviderLastName"));
                Assert.Equal("Lab Report - CBC scan", Value(section, "AttachmentGroupName"));
                XElement observations = section.Element("Observations");
                // Each observation item joins seven labelled parts. The lower-case value flag
                // comes out upper-case, and a missing flag or note leaves a single space after its
                // label.
                Assert.Equal(
                    new[] { "Name:  WBC, Value:  12.1, Units:  K/uL, H / L:  H, Lower Limit:  4.0, Upper Limit:  11.0, Notes:   ",
                            "Name:  RBC, Value:  4.8, Units:  K/uL, H / L:   , Lower Limit:  4.0, Upper Limit:  11.0, Notes:   " },
                    Items(observations));
                XElement table = observations.Element("Table");
                // The table has one header per labelled part of the item text, seven in all.
                Assert.Equal(7, table.Elements("Header").Count());
                Assert.Equal("WBC", table.Elements("Row").First().Elements("Column").First().Value);
            }
        }

        /// <summary>
        /// Checks an assessment form filled in on a visit in three ways: navigation from the visit,
        /// the empty result when no form uid is given, and the section when the form uid is given.
        /// </summary>
        [Fact]
        public void AssessmentFormSectionHoldsTheFormValuesOfTheVisit()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                Guid formUid;
                Guid filledUid;
                using (ObjectContext c = Context(root))
                {
                    Visit visit = NewVisit(c, NewPatient(c, "Jane", "Doe").PersonUid, NewProvider(c, "Gregory", "House").PersonUid, new DateTime(2024, 5, 20));
                    ListAssessmentForm form = new ListAssessmentFormFactory(c).CreateObject();
                    // The form layout holds one TextBox named Pain, which the Pain field reads
                    // from the filled form's current values.
                    form.Data = Layout("<Object type=\"System.Windows.Forms.TextBox, System.Windows.Forms\" name=\"Pain\"/>");
                    VisitAssessmentForm filled = new VisitAssessmentFormFactory(c).CreateObject();
                    filled.VisitUid = visit.VisitUid;
                    filled.AssessmentFormUid = form.AssessmentFormUid;
                    filled.Name = "Pain scale";
                    filled.DisplayOrder = 1;
                    filled.LastModifiedDate = new DateTime(2024, 5, 20);
                    // Filled values sit under data/current, one element per control, with the
                    // value in its Value attribute.
                    filled.Data = "<data><current><Pain Value=\"7\"/></current></data>";
                    visitUid = visit.VisitUid;
                    formUid = form.AssessmentFormUid;
                    filledUid = filled.VisitAssessmentFormUid;
                    c.SaveChanges();
                }

                using (ObjectContext c = Context(root))
                {
                    // A template without parameters navigates to every form of the visit.
                    IContentSource source = Lookup(c, "Assessment Form", out ListDataFormatter row);
                    Assert.Equal(new[] { filledUid }, source.Navigate(c, "Visit", visitUid, null, null).ToArray());
                    // With context objects, as without, a visit uid and no form uid load nothing.
                    new VisitFactory(c).FindObject(visitUid);
                    source.UseContextObjects = true;
                    source.Load(c, "<Fields/>", visitUid, null, "", null);
                    Assert.Equal("", source.Save());
                }

                // Fields and parameters are separate arguments. The parameter text repeats the
                // Pain field with its xpath Format and adds AssessmentFormUid, which picks the
                // form.
                XElement section = Run(root, "Assessment Form", visitUid, "<Field Name=\"Pain\"/>",
                    "<Field Name=\"Pain\">Assessment Form.Pain<Format xpath=\"Pain\"/></Field><AssessmentFormUid>" + formUid + "</AssessmentFormUid>");

                Assert.Equal(visitUid.ToString(), (string)section.Attribute("VisitUid"));
                Assert.Equal("7", Value(section, "Pain"));
                Assert.Equal("2024-05-20", Value(section, "DocumentationDate"));
                // The nested visit and provider sources read the context and field list of this Load.
                Assert.Equal("Incomplete.", Value(section, "InVisitVisitStatus"));
                Assert.Equal("House", Value(section, "InVisitProviderLastName"));
            }
        }

        /// <summary>
        /// Checks the Custom Case section of one case form: its documenter, a table of the form
        /// rows, and the fields read from those rows.
        /// </summary>
        [Fact]
        public void CustomCaseSectionTabulatesTheCaseFormRowsAndItsControls()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid caseUid;
                Guid layoutUid;
                using (ObjectContext c = Context(root))
                {
                    PatientCase patientCase = NewCase(c, NewPatient(c, "Jane", "Doe").PersonUid);
                    ListFormLayout layout = NewLayout(c, "Knee Exam", null);
                    Guid documenter = NewPerson(c, "Gregory", "House").PersonUid;
                    // Two rows, each dated by VisitDate. Weight has a Label and Smoker has none;
                    // Smoker's Checked is Yes in the first row and empty in the second.
                    NewModuleData(c, patientCase, layout, documenter,
                        "<CaseData><Row VisitDate=\"01/05/2024\"><data><Weight Value=\"70\" Label=\"Weight kg\"/><Smoker Value=\"\" Checked=\"Yes\"/></data></Row>"
                        + "<Row VisitDate=\"02/05/2024\"><data><Weight Value=\"68\" Label=\"Weight kg\"/><Smoker Value=\"\" Checked=\"\"/></data></Row></CaseData>");
                    caseUid = patientCase.PatientCaseUid;
                    layoutUid = layout.FormLayoutUid;
                    c.SaveChanges();
                }

                // No field list is given; the parameters name the case form through
                // AssessmentFormUid, set to the layout uid.
                XElement section = Run(root, "Custom Case", caseUid, "", "<AssessmentFormUid>" + layoutUid + "</AssessmentFormUid>");

                Assert.Equal(caseUid.ToString(), (string)section.Attribute("CaseUid"));
                Assert.Equal(layoutUid.ToString(), (string)section.Attribute("CaseFormUid"));
                Assert.Equal("House", Value(section, "DocumentedByLastName"));
                XElement table = section.Element("CaseModuleDetail").Element("Table");
                // Headers are Visit plus one per labelled control. The unlabelled Smoker therefore
                // has a column in each row but no header: two headers against three columns.
                Assert.Equal(new[] { "Visit", "Weight kg" }, table.Elements("Header").Select(h => (string)h.Attribute("Name")).ToArray());
                Assert.Equal(new[] { "01/05/2024", "70", "Yes" }, table.Elements("Row").First().Elements("Column").Select(e => e.Value).ToArray());
                // An empty Checked value comes out as a single space in its column.
                Assert.Equal(new[] { "02/05/2024", "68", " " }, table.Elements("Row").Last().Elements("Column").Select(e => e.Value).ToArray());
                // Weight reads the first row. The Yes element is true because the first row's
                // Smoker is checked Yes; here true is lower-case, unlike the True written by the
                // custom patient and visit sections.
                Assert.Equal("70", Value(section, "Weight"));
                Assert.Equal("true", Value(section, "Yes"));
            }
        }

        /// <summary>
        /// Checks that Custom Patient reads the patient's UserDefinedXml through the field
        /// parameters, including a map lookup for a selected guid.
        /// </summary>
        [Fact]
        public void CustomPatientSectionReadsTheUserDefinedFields()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                Guid planUid = Guid.NewGuid();
                Guid premiumUid = Guid.NewGuid();
                using (ObjectContext c = Context(root))
                {
                    Patient patient = NewPatient(c, "Jane", "Doe");
                    // Plan's Guid attribute holds two uids separated by a semicolon; the section
                    // takes the first one as SelectedGuid.
                    patient.UserDefinedXml = "<data><Employer Value=\"Acme\"/><Plan Value=\"Gold\" Guid=\"" + planUid + ";" + Guid.NewGuid() + "\"/>"
                        + "<Smoker Value=\"\" Checked=\"Yes\" Label=\"Smokes\"/></data>";
                    // An active map source with one item, which maps the plan uid to the premium
                    // uid with Premium as its substitution text.
                    MapSource source = new MapSourceFactory(c).CreateObject();
                    source.Inactive = false;
                    MapItem item = new MapItemFactory(c).CreateObject();
                    item.MapSourceUid = source.MapSourceUid;
                    item.FindTableFromItemUid = planUid;
                    item.FindTableToItemUid = premiumUid;
                    item.SubstitutionText = "Premium";
                    patientUid = patient.PersonUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Custom Patient", patientUid, "<Field Name=\"Employer\"/>",
                    "<Field Name=\"Employer\">Employer<Format xpath=\"Employer\"/></Field>"
                    + "<Field Name=\"Plan\">Plan<Format xpath=\"Plan\"/></Field>"
                    + "<Field Name=\"Yes\">Custom Patient.Smoker.Yes<Format xpath=\"Smoker\" RadioButton=\"Smoker\"/></Field>");

                Assert.Equal(patientUid.ToString(), (string)section.Attribute("PatientUid"));
                Assert.Equal("Acme", Value(section, "Employer"));
                XElement plan = section.Element("Plan");
                Assert.Equal("Gold", plan.Value);
                Assert.Equal(planUid.ToString(), (string)plan.Attribute("SelectedGuid"));
                // MappedValue is the map item's target uid, a comma, then its substitution text.
                Assert.Equal(premiumUid + ",Premium", (string)plan.Attribute("MappedValue"));
                // The Yes field names Smoker.Yes with RadioButton set, so it reads True when
                // Smoker's Checked is Yes. SmokerButtonValue then gives Smoker's Label.
                Assert.Equal("True", Value(section, "Yes"));
                Assert.Equal("Smokes", Value(section, "SmokerButtonValue"));
            }
        }

        /// <summary>
        /// Checks that Custom Visit finds its form through the visit's clinical note type, and
        /// reads each field's value at its xpath.
        /// </summary>
        [Fact]
        public void CustomVisitSectionReadsTheVisitFormThroughItsLayout()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid = NewCustomVisit(root,
                    "<Complaint Value=\"Knee pain\"/><Dx Code10=\"M25.561\" Description=\"Pain in right knee\"/><Side Value=\"\" Checked=\"Left\" Label=\"Left\"/>");

                XElement section = Run(root, "Custom Visit", visitUid, "",
                    "<Field Name=\"Complaint\">Custom Visit.Complaint<Format xpath=\"Exam/Complaint\"/></Field>"
                    + "<Field Name=\"Dx\">Custom Visit.Dx<Format xpath=\"Exam/Dx\"/></Field>"
                    + "<Field Name=\"Left\">Custom Visit.Side.Left<Format xpath=\"Exam/Side\" RadioButton=\"Side\"/></Field>");

                Assert.Equal(visitUid.ToString(), (string)section.Attribute("VisitUid"));
                Assert.Equal("Knee pain", Value(section, "Complaint"));
                // The element keeps the field's xpath in an Xpath attribute.
                Assert.Equal("Exam/Complaint", (string)section.Element("Complaint").Attribute("Xpath"));
                // Dx has no Value attribute, so its text comes from Description and not from
                // Code10.
                Assert.Equal("Pain in right knee", Value(section, "Dx"));
                Assert.Equal("True", Value(section, "Left"));
            }
        }

        /// <summary>
        /// Checks the texts written for group boxes of radio buttons and of check boxes, and for a
        /// procedure units control.
        /// </summary>
        [Fact]
        public void CustomVisitWritesGroupBoxesAndProcedureUnitsThroughTheirDtos()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                // Side has Left checked, and Symptoms has Swelling and Pain checked, separated by
                // a semicolon. Therapy holds its procedure units controls nested by name.
                Guid visitUid = NewCustomVisit(root,
                    "<Side Value=\"\" Checked=\"Left\"/><Symptoms Value=\"\" Checked=\"Swelling;Pain\"/>"
                    + "<Therapy><ControlProcedureUnits Name=\"Therapy\" Units=\"Minutes\"><CheckBox Name=\"TherapyDone\" Value=\"true\" Label=\"Done\"/>"
                    + "<FindTextControl Name=\"TherapyKind\" Value=\"Ultrasound\"/><NumericUpDown Name=\"TherapyAmount\" Value=\"15\"/>"
                    + "<Note Name=\"TherapyNote\" Value=\"left knee\"/></ControlProcedureUnits></Therapy>");

                // Button values come from the layout's Text properties: the checked radio named
                // Left has the layout text Left knee, and that text is what is written.
                XElement section = Run(root, "Custom Visit", visitUid, "",
                    "<Field Name=\"Side\">Custom Visit.Side<Format xpath=\"Exam/Side\"/></Field>"
                    + "<Field Name=\"Symptoms\">Custom Visit.Symptoms<Format xpath=\"Exam/Symptoms\"/></Field>"
                    + "<Field Name=\"Therapy\">Custom Visit.Therapy<Format xpath=\"Exam/Therapy\"/></Field>");

                // Radio buttons: the checked one's label; check boxes: the checked labels in order.
                Assert.Equal("Left knee", Value(section, "SideButtonValue"));
                Assert.Equal("Pain, Swelling", Value(section, "SymptomsButtonValue"));
                // Units: the find-text value, the amount with its unit and the note.
                Assert.Equal("Ultrasound 15 Minutes (left knee)", Value(section, "Therapy"));
            }
        }

        /// <summary>
        /// A uid with no row behind it still yields a section that carries the uid as StatementUid
        /// and has no child elements.
        /// </summary>
        [Fact]
        public void StatementSectionIsTheStatementWrapper()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid statementUid = Guid.NewGuid();

                XElement section = Run(root, "Statement", statementUid);

                Assert.Equal(statementUid.ToString(), (string)section.Attribute("StatementUid"));
                Assert.False(section.HasElements);
            }
        }

        #endregion

        #region Rules and error paths

        /// <summary>
        /// Loading a uid that matches no appointment leaves Save returning an empty string rather
        /// than an empty section.
        /// </summary>
        [Fact]
        public void NothingFoundSavesAnEmptyString()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (ObjectContext c = Context(root))
            {
                // Lookup also hands back the ListDataFormatter row through its out parameter; the
                // rule facts do not use it.
                IContentSource source = Lookup(c, "Appointment", out ListDataFormatter row);
                source.Load(c, "<Fields/>", Guid.NewGuid(), null, "", null);
                Assert.Equal("", source.Save());
            }
        }

        /// <summary>
        /// Checks that an Attachment section can start from an attachment uid instead of a group
        /// uid, and that navigation from a patient filters by attachment type.
        /// </summary>
        [Fact]
        public void AttachmentIsFoundByAttachmentUidAndNavigatedByType()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                Attachment report;
                Attachment photo;
                using (ObjectContext c = Context(root))
                {
                    patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    report = NewAttachment(c, patientUid, "Lab Report", "CBC");
                    photo = NewAttachment(c, patientUid, "Photo", "Knee");
                    c.SaveChanges();
                }

                XElement section = Run(root, "Attachment", photo.AttachmentUid);
                Assert.Equal("Photo - Knee", Value(section, "AttachmentGroupName"));

                using (ObjectContext c = Context(root))
                {
                    IContentSource source = Lookup(c, "Attachment", out ListDataFormatter row);
                    Guid reportType = new AttachmentGroupFactory(c).FindObject(report.AttachmentGroupUid).AttachmentTypeUid;
                    // A Types= parameter with the report's type uid keeps only the report, while
                    // an empty parameter returns both attachments.
                    Assert.Equal(new[] { report.AttachmentUid }, source.Navigate(c, "Patient", patientUid, "Types=" + reportType, null).ToArray());
                    Assert.Equal(2, source.Navigate(c, "Patient", patientUid, "", null).Count);
                }
            }
        }

        /// <summary>
        /// Checks that a permanent signature present in the data does not reach the section when
        /// the field list leaves it out.
        /// </summary>
        [Fact]
        public void ProviderSignatureIsWrittenOnlyWhenAskedFor()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                using (ObjectContext c = Context(root))
                {
                    Provider provider = NewProvider(c, "Gregory", "House");
                    NewSignature(c, provider, true, new DateTime(2023, 1, 1), new byte[] { 9, 9, 9 });
                    providerUid = provider.PersonUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Provider", providerUid, "<Field Name=\"ProviderLastName\"/>");

                Assert.Equal("House", Value(section, "ProviderLastName"));
                Assert.Null(section.Element("ProviderPermanentSignature"));
            }
        }

        /// <summary>
        /// Checks results navigation from a patient: newest result first, a cap on the count, and a
        /// filter by ordering provider.
        /// </summary>
        [Fact]
        public void ResultsNavigationKeepsTheNewestWithinMaxAllowedAndFiltersByProvider()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                Guid house;
                ObservationOrder january;
                ObservationOrder february;
                ObservationOrder march;
                using (ObjectContext c = Context(root))
                {
                    patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    house = NewProvider(c, "Gregory", "House").PersonUid;
                    Guid wilson = NewProvider(c, "James", "Wilson").PersonUid;
                    // Orders are created out of date order, so the newest-first order asserted
                    // below comes from the navigation itself.
                    january = NewOrder(c, patientUid, house, new DateTime(2024, 1, 10));
                    march = NewOrder(c, patientUid, wilson, new DateTime(2024, 3, 10));
                    february = NewOrder(c, patientUid, house, new DateTime(2024, 2, 10));
                    c.SaveChanges();
                }

                using (ObjectContext c = Context(root))
                {
                    IContentSource source = Lookup(c, "Results Tracking", out ListDataFormatter row);

                    // MaxAllowed=2 keeps the two newest of the three orders and drops the oldest.
                    Assert.Equal(new[] { march.ObservationOrderUid, february.ObservationOrderUid },
                        source.Navigate(c, "Patient", patientUid, "Results MaxAllowed=2 ", null).ToArray());
                    // OrderingProviders keeps only the given provider's orders, here the two that
                    // share that provider, newest first.
                    Assert.Equal(new[] { february.ObservationOrderUid, january.ObservationOrderUid },
                        source.Navigate(c, "Patient", patientUid, "Results OrderingProviders=" + house + " ", null).ToArray());
                    // The list after the "current only" marker is the selection, and the last term needs no space after it.
                    Assert.Equal(new[] { february.ObservationOrderUid, january.ObservationOrderUid },
                        source.Navigate(c, "Patient", patientUid, "Results CurrentOrderingProviderOnly OrderingProviders=" + house, null).ToArray());
                }
            }
        }

        /// <summary>
        /// Checks that Custom Case writes a table row for every form row, even one without a data
        /// element. It also checks that the form is still read after its layout is deleted.
        /// </summary>
        [Fact]
        public void CustomCaseClosesRowsWithoutData()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid caseUid;
                Guid layoutUid;
                using (ObjectContext c = Context(root))
                {
                    PatientCase patientCase = NewCase(c, NewPatient(c, "Jane", "Doe").PersonUid);
                    ListFormLayout layout = NewLayout(c, "Knee Exam", null);
                    // Only the first row has a data element; the second row is empty and the third
                    // holds only a note.
                    NewModuleData(c, patientCase, layout, Guid.Empty,
                        "<CaseData><Row VisitDate=\"01/05/2024\"><data><Weight Value=\"70\" Label=\"Weight kg\"/></data></Row>"
                        + "<Row VisitDate=\"01/12/2024\"/><Row VisitDate=\"01/19/2024\"><note/></Row></CaseData>");
                    caseUid = patientCase.PatientCaseUid;
                    layoutUid = layout.FormLayoutUid;
                    // The form's layout was deleted since: its data is still written.
                    layout.Delete();
                    c.SaveChanges();
                }

                XElement section = Run(root, "Custom Case", caseUid, "", "<AssessmentFormUid>" + layoutUid + "</AssessmentFormUid>");

                XElement table = section.Element("CaseModuleDetail").Element("Table");
                // All three rows appear in form order, each dated from its VisitDate.
                Assert.Equal(new[] { "01/05/2024", "01/12/2024", "01/19/2024" },
                    table.Elements("Row").Select(r => r.Elements("Column").First().Value).ToArray());
                Assert.Equal("70", Value(section, "Weight"));
            }
        }

        /// <summary>
        /// Checks that Statement navigates only from a statement batch, and that an empty uid loads
        /// nothing.
        /// </summary>
        [Fact]
        public void StatementNavigatesOnlyFromABatchAndNeedsAUid()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (ObjectContext c = Context(root))
            {
                IContentSource source = Lookup(c, "Statement", out ListDataFormatter row);
                // From a batch the result is an empty list, but from a patient it is null, so a
                // caller must tell those two apart.
                Assert.Empty(source.Navigate(c, "StatementBatch", Guid.NewGuid(), "", null));
                Assert.Null(source.Navigate(c, "Patient", Guid.NewGuid(), "", null));

                // Guid.Empty loads nothing and Save returns an empty string, whereas a random uid
                // yields a section in the statement fact.
                source.Load(c, "<Fields/>", Guid.Empty, null, "", null);
                Assert.Equal("", source.Save());
            }
        }

        #endregion

        #region Chart data made through the entity layer

        /// <summary>
        /// Street, state and zip are fixed, so only the city tells addresses apart; the patient
        /// fact relies on the fixed zip.
        /// </summary>
        private static Address NewAddress(ObjectContext c, string city)
        {
            Address address = new AddressFactory(c).CreateObject();
            address.Address1 = "1 Main Street";
            address.City = city;
            address.State = "IL";
            address.Zip = "62701";
            return address;
        }

        /// <summary>
        /// Creates an appointment with a patient, three providers, a case, a status, a type, a site
        /// with its address and two phones, and a cell phone. Nothing is saved; the caller saves.
        /// </summary>
        private static Appointment NewAppointment(ObjectContext c)
        {
            Patient patient = NewPatient(c, "Jane", "Doe");
            patient.ReferredByProviderUid = NewProvider(c, "Lisa", "Cuddy").PersonUid;
            ListAppointmentStatus status = new ListAppointmentStatusFactory(c).CreateObject();
            status.Name = "Confirmed";
            ListAppointmentType type = new ListAppointmentTypeFactory(c).CreateObject();
            type.Name = "Follow-up";
            ListServiceSite site = new ListServiceSiteFactory(c).CreateObject();
            site.FormalName = "Main Street Clinic";
            site.AddressUid = NewAddress(c, "Springfield").AddressUid;
            site.Phone1Uid = NewPhone(c, "Office", "555-0100").PhoneUid;
            site.Phone2Uid = NewPhone(c, "Fax", "555-0101").PhoneUid;

            Appointment appointment = new AppointmentFactory(c).CreateObject();
            appointment.PatientUid = patient.PersonUid;
            appointment.ProviderUid = NewProvider(c, "Gregory", "House").PersonUid;
            // The appointment's referring provider differs from the patient's, set above, so a
            // test can tell which one a section writes.
            appointment.ReferredbyProviderUid = NewProvider(c, "James", "Wilson").PersonUid;
            appointment.PatientCaseUid = NewCase(c, patient.PersonUid).PatientCaseUid;
            appointment.AppointmentStatusUid = status.AppointmentStatusUid;
            appointment.AppointmentTypeUid = type.AppointmentTypeUid;
            appointment.ServiceSiteUid = site.ServiceSiteUid;
            appointment.PhoneUid = NewPhone(c, "Cell", "555-0199").PhoneUid;
            appointment.StartDateTime = new DateTime(2024, 3, 5, 10, 30, 0);
            appointment.EndDateTime = new DateTime(2024, 3, 5, 11, 0, 0);
            appointment.ReferringDate = new DateTime(2024, 2, 20);
            appointment.AuthorizationCode = "AUTH-1";
            appointment.Reason = "Knee pain";
            appointment.ExternalID = "EXT-9";
            return appointment;
        }

        /// <summary>
        /// Every case gets the same number, name, start date and authorization code, which the case
        /// and appointment assertions expect.
        /// </summary>
        private static PatientCase NewCase(ObjectContext c, Guid patientUid)
        {
            PatientCase patientCase = new PatientCaseFactory(c).CreateObject();
            patientCase.PatientUid = patientUid;
            patientCase.Number = "C-17";
            patientCase.Name = "Knee injury";
            patientCase.StartDate = new DateTime(2024, 1, 15);
            patientCase.AuthorizationCode = "AUTH-7";
            return patientCase;
        }

        private static ListFormLayout NewLayout(ObjectContext c, string name, string data)
        {
            ListFormLayout layout = new ListFormLayoutFactory(c).CreateObject();
            layout.Name = name;
            layout.Data = data;
            return layout;
        }

        /// <summary>
        /// CaseTypeModuleUid takes the layout uid, which is how a module row is tied to its layout;
        /// the modified date is fixed.
        /// </summary>
        private static void NewModuleData(ObjectContext c, PatientCase patientCase, ListFormLayout layout, Guid modifiedBy, string data)
        {
            PatientCaseModuleData moduleData = new PatientCaseModuleDataFactory(c).CreateObject();
            moduleData.PatientCaseUid = patientCase.PatientCaseUid;
            moduleData.CaseTypeModuleUid = layout.FormLayoutUid;
            moduleData.LastModifiedByUid = modifiedBy;
            moduleData.LastModifiedDate = new DateTime(2024, 2, 5);
            moduleData.ModuleData = data;
        }

        /// <summary>
        /// Creates a fresh attachment type on every call, plus a group linked to the person by a
        /// RelAttachmentGroup row and one attachment with fixed file details and thumbnail bytes.
        /// </summary>
        private static Attachment NewAttachment(ObjectContext c, Guid personUid, string typeName, string groupName)
        {
            ListAttachmentType type = new ListAttachmentTypeFactory(c).CreateObject();
            type.Name = typeName;
            AttachmentGroup group = new AttachmentGroupFactory(c).CreateObject();
            group.Name = groupName;
            group.Notes = "fasting";
            group.AttachmentTypeUid = type.AttachmentTypeUid;
            group.LastModifiedDate = new DateTime(2024, 3, 1);
            RelAttachmentGroup link = new RelAttachmentGroupFactory(c).CreateObject();
            link.AttachmentGroupUid = group.AttachmentGroupUid;
            link.PersonUid = personUid;
            Attachment attachment = new AttachmentFactory(c).CreateObject();
            attachment.AttachmentGroupUid = group.AttachmentGroupUid;
            attachment.FileName = "cbc";
            attachment.FileExtension = ".pdf";
            attachment.AttachmentContentType = ".pdf";
            attachment.AttachmentContentSize = 2048;
            attachment.ThumbnailAttachmentContent = new byte[] { 1, 2, 255 };
            return attachment;
        }

        private static void NewClaimFormatValue(ObjectContext c, Provider provider, Guid type, string value)
        {
            ClaimFormatValue identifier = new ClaimFormatValueFactory(c).CreateObject();
            identifier.ProviderUid = provider.PersonUid;
            identifier.ClaimFormatValueTypeUid = type;
            identifier.Value = value;
        }

        /// <summary>
        /// Returns the signature so that a test can compare its uid with the one the section picks.
        /// </summary>
        private static ProviderSignature NewSignature(ObjectContext c, Provider provider, bool permanent, DateTime modified, byte[] signature)
        {
            ProviderSignature providerSignature = new ProviderSignatureFactory(c).CreateObject();
            providerSignature.ProviderUid = provider.PersonUid;
            providerSignature.IsPermanentSignature = permanent;
            providerSignature.IsImage = true;
            providerSignature.LastModifiedDate = modified;
            providerSignature.Signature = signature;
            return providerSignature;
        }

        private static void NewCareLog(ObjectContext c, Patient patient, Provider provider, DateTime date, int minutes)
        {
            PatientCareManagementLog log = new PatientCareManagementLogFactory(c).CreateObject();
            log.PatientUid = patient.PersonUid;
            log.ProviderUid = provider.PersonUid;
            log.LogDate = date;
            log.LogMinutes = minutes;
        }

        /// <summary>
        /// The order and extract times fall two days and one day before the result time passed in.
        /// </summary>
        private static ObservationOrder NewOrder(ObjectContext c, Guid patientUid, Guid orderingProviderUid, DateTime resulted)
        {
            ObservationOrder order = new ObservationOrderFactory(c).CreateObject();
            order.PatientUid = patientUid;
            order.OrderProviderUid = orderingProviderUid;
            order.OrderDateTime = resulted.AddDays(-2);
            order.ExtractDateTime = resulted.AddDays(-1);
            order.ResultDateTime = resulted;
            return order;
        }

        /// <summary>
        /// Units and limits are fixed, as the observation item strings in the results fact expect.
        /// </summary>
        private static void NewValue(ObjectContext c, ObservationOrder order, int displayOrder, string name, string value, string flag)
        {
            ObservationValue observationValue = new ObservationValueFactory(c).CreateObject();
            observationValue.ObservationOrderUid = order.ObservationOrderUid;
            observationValue.DisplayOrder = displayOrder;
            observationValue.Name = name;
            observationValue.ObservationValue = value;
            observationValue.MeasurementUnits = "K/uL";
            observationValue.AbnormalFlagCode = flag;
            observationValue.StringMin = "4.0";
            observationValue.StringMax = "11.0";
        }

        /// <summary>A designer layout: a form holding the given controls.</summary>
        private static string Layout(string controls)
        {
            // Wraps the given controls in a form object named ExamForm; both assessment forms and
            // visit layouts use this wrapper here.
            return "<Object type=\"cyviRix.Prm.Client.UI.BaseControls.PrmForm, cyviRix.Prm.Client.UI\" name=\"ExamForm\">" + controls + "</Object>";
        }

        /// <summary>A visit of clinical note type "Exam" whose VisitData holds the controls under data/Exam.</summary>
        private static Guid NewCustomVisit(CompositionRoot root, string examControls)
        {
            // Creates the data in its own context and saves it before returning, unlike the other
            // helpers.
            using (ObjectContext c = Context(root))
            {
                // The clinical note type is only a fresh uid with no row of its own; the relation
                // row below is what links it to the layout.
                Guid noteType = Guid.NewGuid();
                ListFormLayout layout = NewLayout(c, "Exam", Layout(
                    "<Object type=\"System.Windows.Forms.TextBox, System.Windows.Forms\" name=\"Complaint\"/>"
                    + "<Object type=\"cyviRix.Prm.Client.UI.BaseControls.PrmGroupBox, cyviRix.Prm.Client.UI\" name=\"Side\"><Property name=\"Text\">Side</Property>"
                    + "<Object type=\"System.Windows.Forms.RadioButton, System.Windows.Forms\" name=\"Left\"><Property name=\"Text\">Left knee</Property></Object>"
                    + "<Object type=\"System.Windows.Forms.RadioButton, System.Windows.Forms\" name=\"Right\"><Property name=\"Text\">Right knee</Property></Object></Object>"
                    + "<Object type=\"cyviRix.Prm.Client.UI.BaseControls.PrmGroupBox, cyviRix.Prm.Client.UI\" name=\"Symptoms\">"
                    + "<Object type=\"System.Windows.Forms.CheckBox, System.Windows.Forms\" name=\"Swelling\"><Property name=\"Text\">Swelling</Property></Object>"
                    + "<Object type=\"System.Windows.Forms.CheckBox, System.Windows.Forms\" name=\"Pain\"><Property name=\"Text\">Pain</Property></Object>"
                    + "<Object type=\"System.Windows.Forms.CheckBox, System.Windows.Forms\" name=\"Fever\"><Property name=\"Text\">Fever</Property></Object></Object>"
                    + "<Object type=\"cyviRix.Prm.Client.UI.BaseControls.ControlProcedureUnits, cyviRix.Prm.Client.UI\" name=\"Therapy\"><Property name=\"UnitType\">Units</Property></Object>"));
                RelFormLayoutClinicalNoteType relation = new RelFormLayoutClinicalNoteTypeFactory(c).CreateObject();
                relation.ClinicalNoteTypeUid = noteType;
                // DataTag Exam matches the Exam element that wraps the controls written to
                // VisitData below.
                relation.DataTag = "Exam";
                relation.FormLayoutUid = layout.FormLayoutUid;
                Visit visit = new VisitFactory(c).CreateObject();
                visit.PatientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                visit.ClinicalNoteTypeUid = noteType;
                // VisitData is created for the visit's uid rather than assigned one afterwards.
                VisitData data = new VisitDataFactory(c).CreateObject(visit.VisitUid);
                data.Data = "<data><Exam>" + examControls + "</Exam></data>";
                c.SaveChanges();
                return visit.VisitUid;
            }
        }

        #endregion
    }
}
