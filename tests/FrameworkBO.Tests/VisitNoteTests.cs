/*
 * Exercises the visit note and patient history content sources end to end against a fresh database
 * per test. Each test builds chart rows inside one ObjectContext, calls SaveChanges, leaves the
 * context, and then asks Run for the section XML of a visit or patient uid with a list of Field
 * elements. The assertions read elements and attributes of that XML, including elements the field
 * list never named, such as VisitStatus, PlanComment, ProblemHistory or
 * ActiveMedicationBeforeVisitShort. The private helpers at the end create entities through their
 * factories and link them only by uid. None of the helpers save, so every row they make is stored
 * by the caller's SaveChanges.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ApplicationServer;
using cyviRix.FrameworkBO.Services.NCPDP;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Xunit;
using static FrameworkBO.Tests.ChartData;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// The visit note ("Visit") and patient history ("History") content sources, called as the
    /// template interpreter calls them: the ListDataFormatter row of the name gives the class,
    /// TypeResolver makes it, Load + Save give the section's XML.
    /// </summary>
    public class VisitNoteTests
    {
        /// <summary>
        /// Fixed visit date that most expected strings are derived from, so the date text in an
        /// assertion can be traced back to the setup. For example, VisitDay plus 17 hours is the
        /// completion time 05/20/2024 05:00 PM.
        /// </summary>
        private static readonly DateTime VisitDay = new DateTime(2024, 5, 20);

        #region Jobs

        [Fact]
        public void VisitNoteHoldsThePatientProvidersComplaintHistoryMedicationsVitalsDiagnosesOrdersPlanAndSignature()
        {
            // A new root per test means a new database named with a fresh Guid, so rows from one
            // test never appear in another.
            using (CompositionRoot root = TestRoot.Create())
            {
                // Captured inside the context block so the uid is still available for Run after
                // the context is disposed.
                Guid visitUid;
                using (ObjectContext c = Context(root))
                {
                    Patient patient = NewPatient(c, "Jane", "Doe");
                    Provider provider = NewProvider(c, "Gregory", "House");
                    // The signature row is linked to the provider and later to the visit through
                    // ProviderSignatureUid; with IsImage set, its bytes come back as the
                    // VisitProviderSignature element with a bitmap Format attribute.
                    ProviderSignature signature = new ProviderSignatureFactory(c).CreateObject();
                    signature.ProviderUid = provider.PersonUid;
                    signature.IsImage = true;
                    signature.Signature = new byte[] { 1, 2, 3 };
                    ListServiceSite site = new ListServiceSiteFactory(c).CreateObject();
                    site.FormalName = "Main Street Clinic";
                    // The site's phone is stored as a separate phone row referenced by uid.
                    site.Phone1Uid = NewPhone(c, "Office", "555-0100").PhoneUid;
                    Appointment appointment = new AppointmentFactory(c).CreateObject();
                    appointment.PatientUid = patient.PersonUid;
                    appointment.Reason = "Knee pain";
                    appointment.StartDateTime = VisitDay.AddHours(9);

                    // The visit ties together every row below through VisitUid: the comment,
                    // diagnosis, medication, services, allergy and both observation orders.
                    Visit visit = NewVisit(c, patient.PersonUid, provider.PersonUid, VisitDay);
                    visit.AppointmentUid = appointment.AppointmentUid;
                    visit.ServiceSiteUid = site.ServiceSiteUid;
                    visit.IsCompleted = true;
                    visit.CompletedDate = VisitDay.AddHours(17);
                    visit.ProviderSignatureUid = signature.ProviderSignatureUid;
                    // Display order 1 and a 10:00 modification time; the comment's CC, HPI, plan
                    // and instruction texts feed the CCComment, HPIComment, PlanComment and
                    // PatientInstruction elements.
                    VisitComment comment = NewComment(c, visit, 1, VisitDay.AddHours(10));
                    comment.CCComment = "Knee pain for two weeks";
                    comment.HpiCommentHTML = "<p>Started after a fall.</p>";
                    comment.PlanCommentHTML = "<p>Rest and ice.</p>";
                    comment.PatientInstruction = "Return in 2 weeks";

                    // The diagnosis is the hub of the association paragraph: the ibuprofen row and
                    // both services point at it through VisitDiagnosisUid, giving "Sprain of right
                    // knee: Ibuprofen 600 mg; Complete blood count; Office visit".
                    VisitDiagnosis diagnosis = new VisitDiagnosisFactory(c).CreateObject();
                    diagnosis.VisitUid = visit.VisitUid;
                    diagnosis.Name = "Sprain of right knee";
                    diagnosis.Code10 = "S83.91XA";
                    diagnosis.DxPlanHTML = "<p>Brace for 2 weeks</p>";
                    RelVisitMedication ibuprofen = NewVisitMedication(c, visit, NewSig(c, "Ibuprofen", "600", "Ibuprofen 600 mg tablet, 1 three times a day"));
                    ibuprofen.VisitDiagnosisUid = diagnosis.VisitDiagnosisUid;
                    // The ordered flag splits the two services: 85025 lands in
                    // ServicesOrderedWithCodes with its code, 99213 lands in ServicesPerformed
                    // without one.
                    NewService(c, visit, diagnosis, "85025", "Complete blood count", true);
                    NewService(c, visit, diagnosis, "99213", "Office visit", false);

                    // Passing the visit uid attaches the allergy to this visit; the question's
                    // "Allergen" header becomes the table's column header.
                    NewAllergy(c, patient.PersonUid, visit.VisitUid, NewAllergyQuestion(c), "Penicillin");
                    // The vitals order at 09:00 carries the heart rate value that the HeartRate
                    // field shows as value plus units, "72 bpm".
                    ObservationOrder vitals = NewOrder(c, patient.PersonUid, visit.VisitUid, VisitDay.AddHours(9));
                    NewValue(c, vitals, true, SystemGuid.Vital_Heart_Rate_1, "Heart Rate", "72", "bpm", null);
                    // A second, non-vital order at 11:00 carries the CBC result, so the visit has
                    // both vitals and lab results.
                    ObservationOrder cbc = NewOrder(c, patient.PersonUid, visit.VisitUid, VisitDay.AddHours(11));
                    ListObservation observation = new ListObservationFactory(c).CreateObject();
                    observation.Name = "CBC";
                    cbc.ObservationUid = observation.ObservationUid;
                    cbc.OrderDateTime = VisitDay;
                    // ResultDateTime is VisitDay plus two days, 2024-05-22, which gives the text
                    // "CBC resulted 05/22/2024".
                    cbc.ResultDateTime = VisitDay.AddDays(2);
                    // Non-vital value with flag "h"; the expected ObservationValues text shows it
                    // as "WBC: 12.1 K/uL H", the flag upper-cased after the units.
                    NewValue(c, cbc, false, Guid.NewGuid(), "WBC", "12.1", "K/uL", "h");
                    visitUid = visit.VisitUid;
                    c.SaveChanges();
                }

                // The field list includes "ServicesOrdered", yet the assertions read the
                // ServicesOrderedWithCodes element; the names asked for and the element names read
                // back differ for several fields.
                XElement section = Run(root, "Visit", visitUid, Fields("PatientLastName", "ProviderLastName", "AppointmentReason", "VisitServiceSiteName",
                    "CCComment", "HPIComment", "PatientDrugAllergy", "RX", "HeartRate", "DXWithCodes", "DXAssociationParagraph", "ServicesOrdered",
                    "ServicesPerformed", "ResultsAssociatedThisVisit", "ObservationValues", "PlanParagraph", "PatientInstruction", "VisitApprovalStatus"));

                Assert.Equal(visitUid.ToString(), (string)section.Attribute("VisitUid"));
                // VisitStatus and VisitDate are read although they are not in the field list; the
                // completed visit gives "Complete." and the date is written as yyyy-MM-dd.
                Assert.Equal("Complete.", Value(section, "VisitStatus"));
                Assert.Equal("2024-05-20", Value(section, "VisitDate"));
                Assert.Equal("Doe", Value(section, "PatientLastName"));
                Assert.Equal("House", Value(section, "ProviderLastName"));
                Assert.Equal("Knee pain", Value(section, "AppointmentReason"));
                Assert.Equal("Main Street Clinic", Value(section, "VisitServiceSiteName"));
                Assert.Equal("Knee pain for two weeks", Value(section, "CCComment"));
                // The HPI was stored as "<p>Started after a fall.</p>"; the expected value has the
                // paragraph tags removed, and PlanComment below is handled the same way.
                Assert.Equal("Started after a fall.", Value(section, "HPIComment"));
                // The allergy history group's table, from the history source nested under "Patient".
                Assert.Equal("Allergen", (string)section.Element("PatientDrugAllergy").Element("Table").Element("Header").Attribute("Name"));
                Assert.Equal("Penicillin", section.Element("PatientDrugAllergy").Element("Table").Element("Row").Element("Column").Value);
                // The medication line is the SIG's full text, then " for " and the linked
                // diagnosis name, then ".  <newline/>".
                Assert.Equal("Ibuprofen 600 mg tablet, 1 three times a day for Sprain of right knee.  <newline/>", Value(section.Element("RX"), "FormattedList"));
                Assert.Equal("72 bpm", Value(section, "HeartRate"));
                Assert.Equal("Sprain of right knee (S83.91XA)", Value(section.Element("DXWithCodes"), "FormattedText"));
                Assert.Equal("Sprain of right knee: Ibuprofen 600 mg; Complete blood count; Office visit", Value(section.Element("DXAssociationParagraph"), "FormattedText"));
                Assert.Equal("85025 Complete blood count", Value(section.Element("ServicesOrderedWithCodes"), "FormattedText"));
                Assert.Equal("Office visit", Value(section.Element("ServicesPerformed"), "FormattedText"));
                Assert.Equal("CBC resulted 05/22/2024", Value(section.Element("ResultsAssociatedThisVisit"), "FormattedText"));
                // Units come after the value and the "h" flag is shown upper-cased at the end.
                Assert.Equal("WBC: 12.1 K/uL H", Value(section.Element("ObservationValues"), "FormattedText"));
                Assert.Equal("Rest and ice.", Value(section, "PlanComment"));
                // Built from the diagnosis's DxPlanHTML with its paragraph tags removed, prefixed
                // by the diagnosis name.
                Assert.Equal("Sprain of right knee: Brace for 2 weeks", Value(section.Element("PlanParagraph"), "FormattedText"));
                Assert.Equal("Return in 2 weeks", Value(section, "PatientInstruction"));
                XElement signed = section.Element("VisitProviderSignature");
                // The three signature bytes set earlier come back as this text.
                Assert.Equal("AQID", signed.Value);
                Assert.Equal("bitmap", (string)signed.Attribute("Format"));
                // The approval line uses the visit's CompletedDate, VisitDay plus 17 hours,
                // formatted as MM/dd/yyyy hh:mm tt, with the provider's first and last names.
                Assert.Equal("Electronically signed by: Gregory House on " + VisitDay.AddHours(17).ToString("MM/dd/yyyy hh:mm tt"), Value(section, "VisitApprovalStatus"));
            }
        }

        /// <summary>
        /// Run is given a patient uid rather than a visit uid here, so the history rows are all
        /// patient-level.
        /// </summary>
        [Fact]
        public void HistorySectionHoldsTheCommentAllergiesProblemsDueRulesVitalsAndImmunizations()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                using (ObjectContext c = Context(root))
                {
                    patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    // Active and modified on the same day, so this comment has no later edit.
                    NewHistoryComment(c, patientUid, "Nonsmoker", new DateTime(2024, 1, 1), new DateTime(2024, 1, 1));
                    // Guid.Empty as the visit uid records the allergy against the patient without
                    // any visit.
                    NewAllergy(c, patientUid, Guid.Empty, NewAllergyQuestion(c), "Penicillin");
                    NewProblem(c, patientUid, "Hypertension", new DateTime(2023, 1, 1));
                    ListHMRule rule = new ListHMRuleFactory(c).CreateObject();
                    rule.Name = "Colonoscopy";
                    PatientHMRule due = new PatientHMRuleFactory(c).CreateObject();
                    due.PatientUid = patientUid;
                    due.HMRuleUid = rule.HMRuleUid;
                    // The due date 2024-01-15 is in the past, so the rule is shown as "Past Due
                    // Since:" with that date in the short date format.
                    due.DueDate = (NeoDate)new DateTime(2024, 1, 15);
                    // A patient-level vitals order at 2024-05-01 09:00 whose extract time becomes
                    // the second header of the metric flow table.
                    ObservationOrder vitals = NewOrder(c, patientUid, Guid.Empty, new DateTime(2024, 5, 1, 9, 0, 0));
                    NewValue(c, vitals, true, SystemGuid.Vital_MetricWeight, "Weight", "70", "kg", null);
                    // The same immunization recorded twice is listed once.
                    NewImmunization(c, patientUid, "Influenza", new DateTime(2023, 10, 1));
                    NewImmunization(c, patientUid, "Influenza", new DateTime(2023, 10, 1));
                    // A deleted immunization stays in the table, struck through.
                    NewImmunization(c, patientUid, "Measles", new DateTime(2022, 4, 1)).IsDelete = true;
                    c.SaveChanges();
                }

                XElement section = Run(root, "History", patientUid,
                    Fields("HistoryComment", "DrugAllergy", "ActiveProblems", "HealthMaintenanceRules", "VitalsFlow", "ImmunizationHistory"));

                // The history section carries the patient uid it was run for as an attribute.
                Assert.Equal(patientUid.ToString(), (string)section.Attribute("PatientUid"));
                Assert.Equal("Nonsmoker", Value(section, "HistoryComment"));
                Assert.Equal("Penicillin", section.Element("DrugAllergy").Element("Table").Element("Row").Element("Column").Value);
                Assert.Equal(new[] { "Hypertension" }, Items(section.Element("ActiveProblems")));
                // ProblemHistory is not in the field list but is read from the same section, with
                // the status name appended as "Status: Active".
                Assert.Equal(new[] { "Hypertension Status: Active" }, Items(section.Element("ProblemHistory")));
                XElement rule0 = section.Element("HealthMaintenanceRules").Element("HealthMaintenanceRule");
                Assert.Equal("Colonoscopy", (string)rule0.Attribute("Name"));
                Assert.Equal("Past Due Since: " + new DateTime(2024, 1, 15).ToShortDateString(), (string)rule0.Attribute("DueDate"));
                XElement metric = section.Element("VitalsFlowMetric").Element("Table");
                // Header 0 is the label column; header 1 is the only order's ExtractDateTime
                // formatted as MM/dd/yyyy hh:mm tt.
                Assert.Equal(new DateTime(2024, 5, 1, 9, 0, 0).ToString("MM/dd/yyyy hh:mm tt"), (string)metric.Elements("Header").ElementAt(1).Attribute("Name"));
                Assert.Equal(new[] { "Weight", "70 kg" }, metric.Elements("Row").First().Elements("Column").Select(e => e.Value).ToArray());
                // The non-metric flow converts the same 70 kg: 70 × 2.20462 ≈ 154.32, shown as
                // "154.3 lb".
                Assert.Equal(new[] { "Weight", "154.3 lb" }, section.Element("VitalsFlow").Element("Table").Elements("Row").First().Elements("Column").Select(e => e.Value).ToArray());
                XElement immunizations = section.Element("ImmunizationHistory");
                // Two rows from three recorded immunizations: the duplicate Influenza entry is
                // listed once and the deleted Measles entry remains.
                Assert.Equal(2, immunizations.Element("Table").Elements("Row").Count());
                // The fourth column of the Influenza row is expected as a single space.
                Assert.Equal(new[] { "Influenza", "Inactivated", new DateTime(2023, 10, 1).ToString("MM/dd/yyyy"), " " },
                    immunizations.Element("Table").Element("Row").Elements("Column").Select(e => e.Value).ToArray());
                Assert.Equal(new[] { "<strikethru>Measles</strikethru>", "<strikethru>Inactivated</strikethru>" },
                    immunizations.Element("Table").Elements("Row").Last().Elements("Column").Take(2).Select(e => e.Value).ToArray());
            }
        }

        #endregion

        #region Medications

        [Fact]
        public void AnAddendumMedicationIsSummarizedAndTheShortListKeepsTheShortForm()
        {
            // Covers a medication added after completion, shown in three forms: short list, detail
            // list and addendum summary.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                using (ObjectContext c = Context(root))
                {
                    Visit visit = NewVisit(c, NewPatient(c, "Jane", "Doe").PersonUid, NewProvider(c, "Gregory", "House").PersonUid, VisitDay);
                    visit.IsCompleted = true;
                    visit.CompletedDate = VisitDay.AddHours(17);
                    RelVisitMedication addendum = NewVisitMedication(c, visit, NewSig(c, "Amoxicillin", "500", "Amoxicillin 500 mg capsule, 1 three times a day"));
                    // Marking the row as an addendum adds "(Addendum: …)" to the detail list and
                    // names it in RxAddendumNotes.
                    addendum.IsAddendum = true;
                    addendum.AddendumNotes = "Added after pharmacy call";
                    // Overrides the VisitDay timestamp set by NewVisitMedication; VisitDay plus
                    // one day and 9 hours gives "05/21/2024 09:00 AM" in the notes.
                    addendum.LastModifiedDate = VisitDay.AddDays(1).AddHours(9);
                    visitUid = visit.VisitUid;
                    c.SaveChanges();
                }

                // RXShort and RXDetail are separate fields from RX and are asked for by name.
                XElement section = Run(root, "Visit", visitUid, Fields("RXShort", "RXDetail", "RxAddendumNotes"));

                // The short list holds the short form, without the addendum text of the detail list.
                Assert.Equal("Amoxicillin 500 mg", Value(section.Element("RXShort"), "FormattedText"));
                Assert.Equal("Amoxicillin 500 mg capsule, 1 three times a day (Addendum: Added after pharmacy call).  <newline/>",
                    Value(section.Element("RXDetail"), "FormattedList"));
                // The summary names the addendum medications, then the dated addendum notes follow.
                Assert.Equal("Addendum: Amoxicillin 500 mg<newline/>05/21/2024 09:00 AM: Added after pharmacy call<newline/>", Value(section, "RxAddendumNotes"));
            }
        }

        [Fact]
        public void MedicationsStoppedBeforeTheVisitAreStruckThroughAmongTheActiveOnes()
        {
            // Covers medications carried from an earlier visit into a later visit's list of active
            // medications before that visit.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                using (ObjectContext c = Context(root))
                {
                    Guid patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    Guid providerUid = NewProvider(c, "Gregory", "House").PersonUid;
                    // The earlier visit, 2024-01-10, is where both medications were started.
                    Visit earlier = NewVisit(c, patientUid, providerUid, new DateTime(2024, 1, 10));
                    MedicationSIG lisinopril = NewSig(c, "Lisinopril", "10", "Lisinopril 10 mg tablet daily");
                    lisinopril.OverallStartDate = new DateTime(2024, 1, 10);
                    // A stop date of 2024-03-01 comes before VisitDay (2024-05-20), so lisinopril
                    // is expected struck through with "(stopped)".
                    lisinopril.OverallStopDate = new DateTime(2024, 3, 1);
                    MedicationSIG metformin = NewSig(c, "Metformin", "500", "Metformin 500 mg tablet twice a day");
                    // No stop date is set, so metformin is expected as a plain active line.
                    metformin.OverallStartDate = new DateTime(2024, 1, 10);
                    // Each patient medication reuses the SIG of the visit medication it came from
                    // and records the earlier visit as the one it was entered from.
                    NewPatientMedication(c, patientUid, earlier, NewVisitMedication(c, earlier, lisinopril));
                    NewPatientMedication(c, patientUid, earlier, NewVisitMedication(c, earlier, metformin));
                    // The later visit is the one the section is built for; it has no medications
                    // of its own.
                    visitUid = NewVisit(c, patientUid, providerUid, VisitDay).VisitUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Visit", visitUid, Fields("ActiveMedicationBeforeVisit"));

                Assert.Equal("<strikethru>Lisinopril 10 mg tablet daily (stopped)</strikethru>.  <newline/>Metformin 500 mg tablet twice a day.  <newline/>",
                    Value(section.Element("ActiveMedicationBeforeVisit"), "FormattedList"));
                // The short variant is read from ActiveMedicationBeforeVisitShort, which was not
                // asked for, and uses drug, strength and units instead of the full SIG, joined by
                // "; ".
                Assert.Equal("<strikethru>Lisinopril 10 mg (stopped)</strikethru>; Metformin 500 mg",
                    Value(section.Element("ActiveMedicationBeforeVisitShort"), "FormattedText"));
            }
        }

        [Fact]
        public void RxTrackingNamesThePharmacyClearinghouseTransmissionAndResponse()
        {
            // Covers the tracking lines under a prescription: pharmacy, clearinghouse, readiness,
            // transmission text and pharmacy response.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                string transmission;
                using (ObjectContext c = Context(root))
                {
                    Visit visit = NewVisit(c, NewPatient(c, "Jane", "Doe").PersonUid, NewProvider(c, "Gregory", "House").PersonUid, VisitDay);
                    RelVisitMedication ibuprofen = NewVisitMedication(c, visit, NewSig(c, "Ibuprofen", "600", "Ibuprofen 600 mg tablet, 1 three times a day"));
                    // Queued-for-transmission status is set before submitting; the expected text
                    // shows "Ready To Prescribe: Yes".
                    ibuprofen.eRxStatusUid = SystemGuid.eRxQueueForTransmissionStatusUid;
                    ListPharmacyClearinghouse clearinghouse = new ListPharmacyClearinghouseFactory(c).CreateObject();
                    clearinghouse.PharmacyClearinghouseUid = Guid.NewGuid();
                    clearinghouse.Name = "Surescripts";
                    // The pharmacy reaches the clearinghouse only through this directory entry:
                    // pharmacy → MasterPharmacyUid → PharmacyClearinghouseUid → clearinghouse
                    // name.
                    MasterPharmacy directoryEntry = new MasterPharmacyFactory(c).CreateObject();
                    directoryEntry.ServiceLevelCode = 1;
                    directoryEntry.PharmacyClearinghouseUid = clearinghouse.PharmacyClearinghouseUid;
                    ListPharmacy pharmacy = new ListPharmacyFactory(c).CreateObject();
                    pharmacy.Name = "Corner Drug";
                    pharmacy.MasterPharmacyUid = directoryEntry.MasterPharmacyUid;
                    // The submission's Description is kept and inserted verbatim into the expected
                    // "ePrescribe Information:" line, so the assertion does not depend on its
                    // wording.
                    transmission = root.GetInstance<IPrescribeService>().SubmitERx(visit, Guid.NewGuid(), pharmacy, ibuprofen).Description;
                    // The pharmacy's answer.
                    ibuprofen.SetStatus(RelVisitMedication.Statuss.Rejected, "Prescriber not found");
                    visitUid = visit.VisitUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Visit", visitUid, Fields("RXWithTracking"));

                // Each tracking line starts with a tab marker and ends with a newline marker,
                // following the medication line itself.
                Assert.Equal("Ibuprofen 600 mg tablet, 1 three times a day.  <newline/><tab/>Pharmacy: Corner Drug<newline/><tab/>Clearinghouse: Surescripts<newline/>"
                    + "<tab/>Ready To Prescribe: Yes<newline/><tab/>ePrescribe Information: " + transmission + "<newline/><tab/>Response: Prescriber not found<newline/>",
                    Value(section.Element("RXWithTracking"), "FormattedList"));
            }
        }

        #endregion

        #region Visit rules

        [Fact]
        public void StatusNamesThePrivateVisitAndTheMissingSignatureAndUnaskedBlocksStayOut()
        {
            // Covers the private visit type, the level of care text, a completed visit without a
            // signature, and blocks left out when their fields are not asked for.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                using (ObjectContext c = Context(root))
                {
                    Visit visit = NewVisit(c, NewPatient(c, "Jane", "Doe").PersonUid, NewProvider(c, "Gregory", "House").PersonUid, VisitDay);
                    // The private visit type adds "Private Visit." after "Complete." in
                    // VisitStatus, separated by two spaces.
                    visit.VisitTypeUid = SystemGuid.VisitType_Private;
                    visit.IsCompleted = true;
                    visit.CompletedDate = VisitDay.AddHours(17);
                    VisitComplexity complexity = new VisitComplexityFactory(c).CreateObject();
                    complexity.VisitUid = visit.VisitUid;
                    // The level of care enum value is stored as an int; ModerateComplexity is
                    // shown as "Moderate Complexity".
                    complexity.LevelOfCare = (int)LevelOfCareType.ModerateComplexity;
                    // A medication exists, so the absence of RX and RXShort below comes from the
                    // field list and not from missing data.
                    NewVisitMedication(c, visit, NewSig(c, "Ibuprofen", "600", "Ibuprofen 600 mg tablet, 1 three times a day"));
                    visitUid = visit.VisitUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Visit", visitUid, Fields("VisitStatus", "MedicalDecisionMaking", "VisitApprovalStatus"));

                Assert.Equal("Complete.  Private Visit.", Value(section, "VisitStatus"));
                Assert.Equal("Moderate Complexity", Value(section, "MedicalDecisionMaking"));
                // IsCompleted is set but no ProviderSignatureUid, which gives this message instead
                // of the signed-by line.
                Assert.Equal("Visit is completed but has no signature.", Value(section, "VisitApprovalStatus"));
                // The field list names no medication field: the Needs* answers of Load keep the RX block out.
                Assert.Null(section.Element("RX"));
                Assert.Null(section.Element("RXShort"));
            }
        }

        [Fact]
        public void ReferralsNameTheProvidersReferredTo()
        {
            // Covers a referral to another provider recorded against the visit.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                Guid wilson;
                using (ObjectContext c = Context(root))
                {
                    Guid patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    Visit visit = NewVisit(c, patientUid, NewProvider(c, "Gregory", "House").PersonUid, VisitDay);
                    wilson = NewProvider(c, "James", "Wilson").PersonUid;
                    // The relationship is linked to both the patient and the visit, and
                    // IsReferredTo marks it as a referral to Wilson; its reason is shown in
                    // parentheses.
                    PatientProviderRelationship referral = new PatientProviderRelationshipFactory(c).CreateObject();
                    referral.PatientUid = patientUid;
                    referral.VisitUid = visit.VisitUid;
                    referral.ProviderUid = wilson;
                    referral.IsReferredTo = true;
                    referral.Reason = "Orthopedics";
                    visitUid = visit.VisitUid;
                    c.SaveChanges();
                }

                XElement section = Run(root, "Visit", visitUid, Fields("ReferToProviderLastName", "VisitReferredTo"));

                // Referrals are grouped under ReferToProviders, one ReferTo element per provider,
                // carrying the provider uid as ReferToGuid.
                XElement referTo = section.Element("ReferToProviders").Element("ReferTo");
                Assert.Equal(wilson.ToString(), (string)referTo.Attribute("ReferToGuid"));
                Assert.Equal("Wilson", Value(referTo, "ReferToProviderLastName"));
                Assert.Equal("James Wilson (Orthopedics)", Value(section.Element("VisitReferredTo"), "FormattedText"));
            }
        }

        [Fact]
        public void NextAppointmentsAreFilteredByTheFieldsDynamicId()
        {
            // Covers the DynamicId filters of the next appointments list.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                // Dated from DateTime.Today and not from VisitDay, so the expected lists depend on
                // the run date and not on the visit.
                DateTime next = DateTime.Today.AddDays(3).AddHours(10);
                using (ObjectContext c = Context(root))
                {
                    Guid patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    Provider provider = NewProvider(c, "Gregory", "House");
                    ListServiceSite site = new ListServiceSiteFactory(c).CreateObject();
                    site.Name = "Clinic";
                    // Three appointments: three days ago, ten days ahead, and three days ahead at
                    // 10:00. With Days_7 only the one three days ahead is expected.
                    foreach (DateTime start in new[] { DateTime.Today.AddDays(-3), next.AddDays(7), next })
                    {
                        Appointment appointment = new AppointmentFactory(c).CreateObject();
                        appointment.PatientUid = patientUid;
                        appointment.ProviderUid = provider.PersonUid;
                        appointment.ServiceSiteUid = site.ServiceSiteUid;
                        appointment.StartDateTime = start;
                    }
                    visitUid = NewVisit(c, patientUid, provider.PersonUid, VisitDay).VisitUid;
                    c.SaveChanges();
                }

                // A field element is written by hand here because Fields cannot add the DynamicId
                // attribute.
                XElement section = Run(root, "Visit", visitUid, "<Field Name=\"NextAppointmentsListAll\" DynamicId=\"Days_7\" />");

                XElement list = section.Element("NextAppointmentsListAll");
                // The DynamicId is echoed back on the output element.
                Assert.Equal("Days_7", (string)list.Attribute("DynamicId"));
                Assert.Equal(next.ToString("MM/dd/yyyy hh:mm tt") + " At: Clinic With: Gregory House<newline/>", list.Value);
                // NextAppointmentDate is written with the invariant culture in yyyy-MM-dd form.
                Assert.Equal(next.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Value(section, "NextAppointmentDate"));
                // A second run with Amount_2 expects exactly two entries, counted by splitting on
                // the newline marker and dropping empty pieces.
                XElement firstTwo = Run(root, "Visit", visitUid, "<Field Name=\"NextAppointmentsListAll\" DynamicId=\"Amount_2\" />").Element("NextAppointmentsListAll");
                Assert.Equal(2, firstTwo.Value.Split(new[] { "<newline/>" }, StringSplitOptions.RemoveEmptyEntries).Length);
                Assert.Equal("Clinic", Value(section, "NextAppointmentSite"));
            }
        }

        #endregion

        #region History rules

        [Fact]
        public void RestrictedHistoryItemsAreLeftOutOfTheirTable()
        {
            // Covers history rows hidden by a restricted patient list.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                Guid latex;
                using (ObjectContext c = Context(root))
                {
                    patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    ListQuestion question = NewAllergyQuestion(c);
                    NewAllergy(c, patientUid, Guid.Empty, question, "Penicillin");
                    // The Latex row's PatientHistoryUid is kept so it can be placed on the
                    // restricted list after saving.
                    latex = NewAllergy(c, patientUid, Guid.Empty, question, "Latex").PatientHistoryUid;
                    c.SaveChanges();
                }

                // Only the Latex history uid is put on the restricted list, so only that allergy
                // should drop out of the table.
                RestrictedPatient restricted = new RestrictedPatient(patientUid, false);
                restricted.RestrictedPatientHistoryUids.Add(latex);
                XElement section = Run(root, "History", patientUid, Fields("DrugAllergy"), restricted: restricted);

                Assert.Equal(new[] { "Penicillin" }, section.Element("DrugAllergy").Element("Table").Elements("Row").Select(r => r.Element("Column").Value).ToArray());
            }
        }

        [Fact]
        public void HistoryWithinAVisitShowsTheCommentAddendaAndTheProblemsBeforeTheVisit()
        {
            // Covers the history section built for a visit uid, where comments and problems are
            // placed relative to the visit.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid visitUid;
                using (ObjectContext c = Context(root))
                {
                    Guid patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    Visit visit = NewVisit(c, patientUid, NewProvider(c, "Gregory", "House").PersonUid, VisitDay);
                    visit.IsCompleted = true;
                    visit.CompletedDate = VisitDay.AddHours(17);
                    // The first comment: active and modified on 2024-01-01, well before the visit.
                    NewHistoryComment(c, patientUid, "Nonsmoker", new DateTime(2024, 1, 1), new DateTime(2024, 1, 1));
                    // Edited the day after the visit was signed: the comment list shows it as the final addendum.
                    NewHistoryComment(c, patientUid, "Former smoker", VisitDay, VisitDay.AddDays(1));
                    // Active 2023-01-01, before the visit, so it appears in both problem lists.
                    NewProblem(c, patientUid, "Hypertension", new DateTime(2023, 1, 1));
                    // Active on the visit day itself; it is expected among the active problems but
                    // not among those before the visit.
                    NewProblem(c, patientUid, "Knee sprain", VisitDay);
                    visitUid = visit.VisitUid;
                    c.SaveChanges();
                }

                // Given a visit uid, the history source places comments and problems relative to
                // that visit.
                XElement section = Run(root, "History", visitUid, Fields("HistoryCommentAddendumNotes", "ActiveProblems"));

                // The current comment is the later-modified one, "Former smoker".
                Assert.Equal("Former smoker", Value(section, "HistoryComment"));
                XElement addenda = section.Element("HistoryCommentAddendumNotes");
                Assert.Equal("rtftextlist", (string)addenda.Attribute("Type"));
                // Captions run in order: the 2024-01-01 comment is "Initial Comment" and the
                // post-visit edit is "Final Comment".
                Assert.Equal(new[] { "Initial Comment", "Final Comment" }, addenda.Elements("RtfText").Select(e => (string)e.Attribute("Caption")).ToArray());
                Assert.Equal(new[] { "Nonsmoker", "Former smoker" }, addenda.Elements("RtfText").Select(e => e.Value).ToArray());
                Assert.Equal(new[] { "Hypertension", "Knee sprain" }, Items(section.Element("ActiveProblems")));
                // ActiveProblemsBeforeVisit is read although only ActiveProblems was asked for.
                Assert.Equal(new[] { "Hypertension" }, Items(section.Element("ActiveProblemsBeforeVisit")));
            }
        }

        [Fact]
        public void VitalsFlowKeepsTheLatestMaxRowsOrdersAndFlagsMissingSettings()
        {
            // Covers the MaxRows limit of the shipped observation settings and the message shown
            // when no settings exist.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                using (ObjectContext c = Context(root))
                {
                    patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    // Six monthly orders, January to June 2024, with weights 71 to 76 kg.
                    for (int month = 1; month <= 6; month++)
                    {
                        ObservationOrder order = NewOrder(c, patientUid, Guid.Empty, new DateTime(2024, month, 1, 9, 0, 0));
                        NewValue(c, order, true, SystemGuid.Vital_MetricWeight, "Weight", (70 + month).ToString(CultureInfo.InvariantCulture), "kg", null);
                    }
                    c.SaveChanges();
                }

                // The shipped settings show the latest 5 (MaxRows), newest first.
                XElement table = Run(root, "History", patientUid, Fields("VitalsFlowMetric")).Element("VitalsFlowMetric").Element("Table");
                // Six headers: the label column plus the latest five orders, February to June.
                Assert.Equal(6, table.Elements("Header").Count());
                // Newest first: June's 76 kg down to February's 72 kg; January's 71 kg is beyond
                // the five kept.
                Assert.Equal(new[] { "Weight", "76 kg", "75 kg", "74 kg", "73 kg", "72 kg" }, table.Elements("Row").First().Elements("Column").Select(e => e.Value).ToArray());

                using (ObjectContext c = Context(root))
                {
                    // Every default setting row is deleted and saved, so the second run has none
                    // to read.
                    foreach (ObservationDefaultSetting setting in new ObservationDefaultSettingFactory(c).FindAllObjects())
                    {
                        setting.Delete();
                    }
                    c.SaveChanges();
                }

                table = Run(root, "History", patientUid, Fields("VitalsFlowMetric")).Element("VitalsFlowMetric").Element("Table");
                // Without settings, the table is expected to have seven headers, one more than
                // with the shipped settings.
                Assert.Equal(7, table.Elements("Header").Count());
                // The missing settings are reported as text in the last row's first column.
                Assert.Equal("Unable to locate Observation Default Settings", table.Elements("Row").Last().Element("Column").Value);
            }
        }

        [Fact]
        public void VitalsFlowShowsThePracticesCustomItemsUnderTheirLabels()
        {
            // Covers a practice-defined custom observation item added to the vitals flow.
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                using (ObjectContext c = Context(root))
                {
                    patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    Guid painScale = Guid.NewGuid();
                    ObservationCustomSetting custom = new ObservationCustomSettingFactory(c).CreateObject();
                    // Single requires exactly one default setting in the shipped data, and throws
                    // otherwise; the custom item is attached to it.
                    custom.ObservationDefaultSettingUid = new ObservationDefaultSettingFactory(c).FindAllObjects().Single().ObservationDefaultSettingUid;
                    // A fresh item uid shared by the custom setting and the value recorded below,
                    // which is how the value is matched to the label.
                    custom.ObservationItemUid = painScale;
                    custom.LabelText = "Pain Scale";
                    custom.DisplayOrder = 1;
                    ObservationOrder vitals = NewOrder(c, patientUid, Guid.Empty, new DateTime(2024, 5, 1, 9, 0, 0));
                    NewValue(c, vitals, true, SystemGuid.Vital_MetricWeight, "Weight", "70", "kg", null);
                    // The value is recorded under the name "Pain", but the expected row uses the
                    // custom LabelText "Pain Scale"; it has no units.
                    NewValue(c, vitals, true, painScale, "Pain", "4", null, null);
                    c.SaveChanges();
                }

                XElement table = Run(root, "History", patientUid, Fields("VitalsFlow")).Element("VitalsFlow").Element("Table");

                // With custom items the default rows stop at blood pressure (seven rows); the custom item follows them.
                Assert.Equal(8, table.Elements("Row").Count());
                // Last row: the custom label and its bare value, with no units since none were
                // given.
                Assert.Equal(new[] { "Pain Scale", "4" }, table.Elements("Row").Last().Elements("Column").Select(e => e.Value).ToArray());
            }
        }

        #endregion

        #region Fields and chart data made through the entity layer

        /// <summary>
        /// Turns field names into the Field element fragment Run expects, e.g. ("A", "B") gives
        /// &lt;Field Name="A" /&gt;&lt;Field Name="B" /&gt;. Names are inserted as-is, with no XML
        /// escaping.
        /// </summary>
        private static string Fields(params string[] names)
        {
            return string.Concat(names.Select(n => "<Field Name=\"" + n + "\" />"));
        }

        /// <summary>
        /// Creates an empty visit comment linked to the visit; the caller sets the comment texts.
        /// </summary>
        private static VisitComment NewComment(ObjectContext c, Visit visit, int displayOrder, DateTime modified)
        {
            VisitComment comment = new VisitCommentFactory(c).CreateObject();
            comment.VisitUid = visit.VisitUid;
            comment.DisplayOrder = displayOrder;
            comment.LastModifiedDate = modified;
            return comment;
        }

        /// <summary>
        /// Units are always "mg", so the short form reads drug, strength and mg, e.g. "Ibuprofen
        /// 600 mg"; the full text is used for the detail lines.
        /// </summary>
        private static MedicationSIG NewSig(ObjectContext c, string drug, string strength, string fullText)
        {
            MedicationSIG sig = new MedicationSIGFactory(c).CreateObject();
            sig.DrugName = drug;
            sig.Strength = strength;
            sig.StrengthUnits = "mg";
            sig.FullTextSIG = fullText;
            return sig;
        }

        /// <summary>
        /// Links a visit to a SIG; LastModifiedDate defaults to VisitDay and callers override it
        /// for addenda.
        /// </summary>
        private static RelVisitMedication NewVisitMedication(ObjectContext c, Visit visit, MedicationSIG sig)
        {
            RelVisitMedication medication = new RelVisitMedicationFactory(c).CreateObject();
            medication.VisitUid = visit.VisitUid;
            medication.MedicationSIGUid = sig.MedicationSIGUid;
            medication.LastModifiedDate = VisitDay;
            return medication;
        }

        /// <summary>
        /// Creates the patient-level medication from a visit medication, keeping its SIG, its row
        /// uid and the visit it came from.
        /// </summary>
        private static void NewPatientMedication(ObjectContext c, Guid patientUid, Visit visit, RelVisitMedication prescribed)
        {
            RelPatientMedication medication = new RelPatientMedicationFactory(c).CreateObject();
            medication.PatientUid = patientUid;
            medication.MedicationSIGUid = prescribed.MedicationSIGUid;
            medication.RelVisitMedicationUid = prescribed.RelVisitMedicationUid;
            medication.EnteredFromVisitUid = visit.VisitUid;
        }

        /// <summary>
        /// Creates a procedure list entry and a visit service linked to the visit and to the
        /// diagnosis; the ordered flag decides whether it counts as ordered or performed.
        /// </summary>
        private static void NewService(ObjectContext c, Visit visit, VisitDiagnosis diagnosis, string code, string description, bool ordered)
        {
            ListProcedure procedure = new ListProcedureFactory(c).CreateObject();
            procedure.Code = code;
            procedure.ShortDescription = description;
            VisitProcedure service = new VisitProcedureFactory(c).CreateObject();
            service.VisitUid = visit.VisitUid;
            service.ProcedureUid = procedure.ProcedureUid;
            service.VisitDiagnosisUid = diagnosis.VisitDiagnosisUid;
            service.IsOrdered = ordered;
        }

        /// <summary>
        /// An active drug-allergy question in display order 1 with column width 10, whose header
        /// becomes the allergy table's column header.
        /// </summary>
        private static ListQuestion NewAllergyQuestion(ObjectContext c)
        {
            ListQuestion question = new ListQuestionFactory(c).CreateObject();
            question.HistoryGroupUid = SystemGuid.HistoryGroupDrugAllergy;
            question.Header = "Allergen";
            question.DisplayOrder = 1;
            question.Colwidth = 10;
            question.Inactive = false;
            return question;
        }

        /// <summary>
        /// Creates a drug-allergy history record plus one detail holding the answer for the
        /// question, and returns the record so its uid can be used, as in the restricted test.
        /// </summary>
        private static PatientHistory NewAllergy(ObjectContext c, Guid patientUid, Guid visitUid, ListQuestion question, string answer)
        {
            PatientHistory history = new PatientHistoryFactory(c).CreateObject();
            history.PatientUid = patientUid;
            history.VisitUid = visitUid;
            history.HistoryGroupUid = SystemGuid.HistoryGroupDrugAllergy;
            history.HistoryGroupName = "Drug Allergy";
            history.LastModifiedDate = new DateTime(2024, 2, 1);
            PatientHistoryDetail detail = new PatientHistoryDetailFactory(c).CreateObject();
            detail.PatientHistoryUid = history.PatientHistoryUid;
            detail.QuestionUid = question.QuestionUid;
            detail.AnswerName = answer;
            return history;
        }

        /// <summary>
        /// ActiveDate and LastModifiedDate are separate: a comment modified after a visit's
        /// completion is treated as an addendum.
        /// </summary>
        private static void NewHistoryComment(ObjectContext c, Guid patientUid, string text, DateTime active, DateTime modified)
        {
            PatientHistoryComment comment = new PatientHistoryCommentFactory(c).CreateObject();
            comment.PatientUid = patientUid;
            comment.Comment = text;
            comment.ActiveDate = (NeoDate)active;
            comment.LastModifiedDate = modified;
        }

        /// <summary>
        /// Each call creates its own "Active" status row with ActiveStatus true and links the
        /// problem to it.
        /// </summary>
        private static void NewProblem(ObjectContext c, Guid patientUid, string name, DateTime active)
        {
            ListProblemStatus status = new ListProblemStatusFactory(c).CreateObject();
            status.Name = "Active";
            status.ActiveStatus = true;
            PatientProblemDiagnosisHistory problem = new PatientProblemDiagnosisHistoryFactory(c).CreateObject();
            problem.PatientUid = patientUid;
            problem.Name = name;
            problem.IsPatientProblem = true;
            problem.ProblemStatusUid = status.ProblemStatusUid;
            problem.ActiveDate = (NeoDate)active;
        }

        /// <summary>
        /// Guid.Empty as visitUid records the order at patient level; the extract time is what the
        /// flow tables use as a column header.
        /// </summary>
        private static ObservationOrder NewOrder(ObjectContext c, Guid patientUid, Guid visitUid, DateTime extracted)
        {
            ObservationOrder order = new ObservationOrderFactory(c).CreateObject();
            order.PatientUid = patientUid;
            order.VisitUid = visitUid;
            order.ExtractDateTime = extracted;
            return order;
        }

        /// <summary>
        /// The vital flag separates vitals, shown in HeartRate and the vitals flow tables, from
        /// results, shown in ObservationValues; units and flag may be null.
        /// </summary>
        private static void NewValue(ObjectContext c, ObservationOrder order, bool vital, Guid item, string name, string value, string units, string flag)
        {
            ObservationValue observationValue = new ObservationValueFactory(c).CreateObject();
            observationValue.ObservationOrderUid = order.ObservationOrderUid;
            observationValue.IsVitals = vital;
            observationValue.ObservationItemUid = item;
            observationValue.Name = name;
            observationValue.ObservationValue = value;
            observationValue.MeasurementUnits = units;
            observationValue.AbnormalFlagCode = flag;
        }

        /// <summary>
        /// Always records the vaccine type as "Inactivated", which is the second column of every
        /// immunization row; the row is returned so callers can mark it deleted.
        /// </summary>
        private static ImmunizationHistory NewImmunization(ObjectContext c, Guid patientUid, string vaccine, DateTime administered)
        {
            ImmunizationHistory immunization = new ImmunizationHistoryFactory(c).CreateObject();
            immunization.PatientUid = patientUid;
            immunization.VaccineName = vaccine;
            immunization.TypeofVaccineName = "Inactivated";
            immunization.AdministeredDateTime = (NeoDate)administered;
            return immunization;
        }

        #endregion
    }
}
