/*
 * Tests that drive three services through a composition root against a local Corepoint stub: the
 * Rx coupon download and confirmation service, the EKOS publisher of patients, providers,
 * guarantors and claims, and the refill-response sender. Each test builds an entity graph in an
 * ObjectContext and saves it. It calls the service, then checks two things: what the stub recorded
 * (server.Coupons, server.Ekos, server.Rtps) and what rows the service wrote, usually read back in
 * a fresh context. The class fixture shares one stub across all tests here, so tests match stub
 * entries by unique NDCs, transaction ids or foreign object uids rather than assuming the stub's
 * lists start empty. Each test makes its own root with TestRoot.Create, while the stub's recorded
 * lists keep growing across tests.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppService.Core.Models.RxCoupon;
using ApplicationServer;
using cyviRix.FrameworkBO.Services.NCPDP;
using cyviRix.FrameworkBO.Services.RxCoupon.Interfaces;
using cyviRix.FrameworkBO.WebServices;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.MessageRxRefillData;
using Neo.Core;
using Newtonsoft.Json.Linq;
using Stubs.Corepoint;
using Xunit;
using static FrameworkBO.Tests.ChartData;

namespace FrameworkBO.Tests
{
    /// <summary>The Corepoint stand-in on the port the shipped integration partners name.</summary>
    public sealed class CorepointFixture : IDisposable
    {
        /// <summary>
        /// Start is chained onto construction and its result is stored, so the stub is already
        /// listening when xUnit hands the fixture to the first test of the class.
        /// </summary>
        public CorepointServer Server { get; } = new CorepointServer(8741).Start();

        /// <summary>
        /// xUnit calls this once, after the last test of the class, so the stub stays up for every
        /// test that shares it.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>Rx coupons, EKOS outbound records and refill responses, from the program's root.</summary>
    public class RxEkosTests : IClassFixture<CorepointFixture>
    {
        /// <summary>
        /// The SCRIPT elements in a REFRES RawMessage are namespace-qualified, so every Element
        /// lookup in the refill tests must combine this namespace with the local name, or it
        /// returns null.
        /// </summary>
        private static readonly XNamespace Script = "http://www.ncpdp.org/schema/SCRIPT";
        /// <summary>
        /// Small PDF-shaped byte content registered with the coupon stub; tests compare stored form
        /// data and downloads byte for byte against this same array.
        /// </summary>
        private static readonly byte[] Pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%coupon\n%%EOF\n");
        /// <summary>
        /// The stub shared through the fixture; its recorded requests, confirmations and records
        /// include those of tests that ran earlier.
        /// </summary>
        private readonly CorepointServer server;

        public RxEkosTests(CorepointFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>
        /// Takes the first 8 hex digits of a new Guid in "N" format, which has no hyphens, so "NDC"
        /// becomes something like "NDC3f2a9c01". Distinct keys let Single and Last on the shared
        /// stub find only this test's entries.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// The birthdate 17 May 1980 is what PublishesAPatient expects as DOB. The patient is
        /// created for the person's uid, so patient.PersonUid and the person's uid are the same
        /// key.
        /// </summary>
        private static Patient NewPatient(ObjectContext oc, string first, string last)
        {
            Person person = NewPerson(oc, first, last);
            person.Birthdate = (NeoDate)new DateTime(1980, 5, 17);
            return new PatientFactory(oc).CreateObject(person.PersonUid);
        }

        /// <summary>
        /// The SPI is "SPI" plus the last name, which the refill test expects as the SCRIPT From
        /// header ("SPIDoctor"). The DEA value is expected as ID1Value when publishing. A UserPRM
        /// row is also created for the same person, and PublishesAProvider deletes it again.
        /// </summary>
        private static Provider NewProvider(ObjectContext oc, string first, string last)
        {
            Person person = NewPerson(oc, first, last);
            Provider provider = new ProviderFactory(oc).CreateObject(person.PersonUid);
            provider.NPI = "1234567893";
            provider.SPI = "SPI" + last;
            provider.DEA = "AB1234563";
            new UserPRMFactory(oc).CreateObject(person.PersonUid);
            return provider;
        }

        /// <summary>
        /// Fixed address parts; the guarantor test expects them joined as "1 Main St, Suite 4,
        /// Springfield, IL 62701" once Address2 is added.
        /// </summary>
        private static Address NewAddress(ObjectContext oc)
        {
            Address address = new AddressFactory(oc).CreateObject();
            address.Address1 = "1 Main St";
            address.City = "Springfield";
            address.State = "IL";
            address.Zip = "62701";
            return address;
        }

        #region Rx coupons

        /// <summary>A visit medication of a new patient's visit, saved.</summary>
        private static Guid NewVisitMedication(ObjectContext oc, string drugName, string ndc)
        {
            // The visit, SIG and visit medication are linked only by uid, and nothing is saved
            // until the single SaveChanges at the end.
            Patient patient = NewPatient(oc, "Carla", "Coupon");
            Visit visit = new VisitFactory(oc).CreateObject();
            visit.PatientUid = patient.PersonUid;
            visit.VisitDate = (NeoDate)DateTime.Today;
            MedicationSIG sig = new MedicationSIGFactory(oc).CreateObject();
            sig.DrugName = drugName;
            sig.NDC = ndc;
            RelVisitMedication rvm = new RelVisitMedicationFactory(oc).CreateObject();
            rvm.VisitUid = visit.VisitUid;
            rvm.MedicationSIGUid = sig.MedicationSIGUid;
            rvm.LastModifiedByUid = Guid.NewGuid();
            // Saving before returning the uid lets a later context, or the service, load the
            // medication from the database.
            oc.SaveChanges();
            return rvm.RelVisitMedicationUid;
        }

        [Fact]
        public async Task GetsTheCouponDocumentForAPrescription()
        {
            // A fresh root per test; the coupon stub is the shared one, so the offer below is
            // keyed by a unique NDC.
            CompositionRoot root = TestRoot.Create();
            string ndc = Unique("NDC");
            string transaction = Unique("ORX-");
            // Registers an OptimizeRx offer for the NDC. The arguments after the transaction id
            // are read back later: "610020" as ORxBin and "ORXPCN" as ORxPCN. The PDF is expected
            // as the form's data.
            server.Coupons.AddOptimizeRxOffer(ndc, transaction, "610020", "ORXGRP", "ORXPCN", Pdf);
            Guid rvmUid;
            // The medication is created and saved in one context, which is disposed before the
            // service runs in a second one, so the service works from the saved rows.
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                rvmUid = NewVisitMedication(oc, "Atorvastatin 20 mg", ndc);
            }

            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                // The service receives the caller's context, so whatever it creates or changes is
                // saved by the SaveChanges on the next line.
                RxCouponDownloadResponseDto result = await root.GetInstance<IRxCouponService>().GetRxDocumentsAsync(oc, rvmUid, "jdoe");
                oc.SaveChanges();

                Assert.True(result.IsAvailable);
                Assert.Equal(rvmUid, result.RelVisitMedicationUid);
                VisitEduForm form = new VisitEduFormFactory(oc).FindObject(result.VisitEduFormUid);
                // The form name joins the drug name, "- OptimizeRX Coupon " and the offer's
                // transaction id.
                Assert.Equal("Atorvastatin 20 mg- OptimizeRX Coupon " + transaction, form.Name);
                Assert.Equal(Pdf, form.Data);
                // Notes is used as a URL; downloading it must return the same PDF bytes that were
                // stored in Data.
                Assert.Equal(Pdf, new System.Net.WebClient().DownloadData(form.Notes));
                RelVisitMedication rvm = new RelVisitMedicationFactory(oc).FindObject(rvmUid);
                Assert.Equal("610020", rvm.FormularyXML.ORxBin);
                Assert.Equal("ORXPCN", rvm.FormularyXML.ORxPCN);
            }
            // A download on its own produces exactly one confirmation for the transaction, with
            // mode "esend"; Single fails if none or several were sent.
            CouponConfirmation confirmation = server.Coupons.Confirmations.Single(c => c.TransactionId == transaction);
            Assert.Equal("esend", confirmation.Mode);
            // Last is used because the shared stub may hold other requests; matching the NDC
            // selects this test's request before checking insuranceEligibility "0" and preference
            // "P".
            JToken request = server.Coupons.Requests.Last(r => r.ToString().Contains(ndc));
            Assert.Equal("0", (string)request["RXCouponService"]["insuranceEligibility"]);
            Assert.Equal("P", (string)request["RXCouponService"]["preference"]);
        }

        [Fact]
        public void ConfirmsCouponTransactions()
        {
            string optimizeRx = Unique("ORX-");
            server.Coupons.AddOptimizeRxOffer(Unique("NDC"), optimizeRx, "1", "2", "3", Pdf);
            server.Coupons.AddLdmOffer(Unique("NDC"), "7001", new LdmProgram("41", "Savings card", Pdf));
            // The confirmation calls need no database context, only the service from a root.
            IRxCouponService service = TestRoot.Create().GetInstance<IRxCouponService>();

            // The confirmation methods report success as a bool; a registered OptimizeRx
            // transaction confirmed with mode "print" returns true.
            Assert.True(service.SendOptimizeRxConfirmation(optimizeRx, "print"));
            Assert.True(service.SendLdmConfirmation("7001", "view", "41"));
            // "99" is not among the programs registered for transaction "7001", so this
            // confirmation returns false.
            Assert.False(service.SendLdmConfirmation("7001", "view", "99"));

            Assert.Equal("print", server.Coupons.Confirmations.Single(c => c.TransactionId == optimizeRx).Mode);
            // Kind is part of the filter because OptimizeRx and LDM confirmations share one list
            // on the stub.
            CouponConfirmation ldm = server.Coupons.Confirmations.Single(c => c.Kind == "LDM" && c.TransactionId == "7001");
            Assert.Equal("41", ldm.ProgramId);
        }

        [Fact]
        public async Task StoresAnLdmProgramOnceWithoutConfirmingIt()
        {
            CompositionRoot root = TestRoot.Create();
            string ndc = Unique("NDC");
            // Two programs are offered for the NDC; the stored form uses the first ("52", "Copay
            // card").
            server.Coupons.AddLdmOffer(ndc, "8123", new LdmProgram("52", "Copay card", Pdf), new LdmProgram("53", "Second card", Pdf));
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                Guid rvmUid = NewVisitMedication(oc, "Insulin glargine", ndc);
                IRxCouponService service = root.GetInstance<IRxCouponService>();

                // The first call stores the program and the context is saved. The second call on
                // the same medication then reports nothing available, so the program is stored
                // only once.
                RxCouponDownloadResponseDto first = await service.GetRxDocumentsAsync(oc, rvmUid, "jdoe");
                oc.SaveChanges();
                RxCouponDownloadResponseDto again = await service.GetRxDocumentsAsync(oc, rvmUid, "jdoe");

                Assert.True(first.IsAvailable);
                VisitEduForm form = new VisitEduFormFactory(oc).FindObject(first.VisitEduFormUid);
                Assert.Equal("Copay card", form.Name);
                // The transaction and program ids arrive as strings ("8123", "52") and are stored
                // in numeric fields.
                Assert.Equal(8123, form.LDM_TransactionIdNull);
                Assert.Equal(52, form.LDM_ProgramIdNull);
                // For an LDM program, the PDF is stored base64-encoded in AddendumNotes.
                Assert.Equal(Convert.ToBase64String(Pdf), form.AddendumNotes);
                // The LDM path writes no OptimizeRx BIN into the medication's formulary data.
                Assert.Null(new RelVisitMedicationFactory(oc).FindObject(rvmUid).FormularyXML.ORxBin);
                Assert.False(again.IsAvailable);
            }
            // Unlike the OptimizeRx path, the LDM download sends no confirmation for its
            // transaction.
            Assert.DoesNotContain(server.Coupons.Confirmations, c => c.TransactionId == "8123");
        }

        [Fact]
        public async Task SendsADrugNameWithQuotesAsValidJson()
        {
            CompositionRoot root = TestRoot.Create();
            string ndc = Unique("NDC");
            server.Coupons.AddOptimizeRxOffer(ndc, Unique("ORX-"), "1", "2", "3", Pdf);
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                // The drug name holds a double quote, a percent sign and a backslash, all of which
                // need escaping in JSON.
                Guid rvmUid = NewVisitMedication(oc, "Lidocaine 5% \"Patch\" C:\\", ndc);

                RxCouponDownloadResponseDto result = await root.GetInstance<IRxCouponService>().GetRxDocumentsAsync(oc, rvmUid, "jdoe");

                Assert.True(result.IsAvailable);
            }
            JToken request = server.Coupons.Requests.Last(r => r.ToString().Contains(ndc));
            // Reading DrugName back from the recorded JToken shows the value reached the stub as
            // parseable JSON, with the quote and backslash intact.
            Assert.Equal("Lidocaine 5% \"Patch\" C:\\", (string)request.SelectToken("RXCouponService.RelVisitMedication.MedicationSIG.DrugName"));
        }

        [Fact]
        public async Task AsksNothingWhenTheCouponPartnerIsInactive()
        {
            CompositionRoot root = TestRoot.Create();
            string ndc = Unique("NDC");
            server.Coupons.AddOptimizeRxOffer(ndc, Unique("ORX-"), "1", "2", "3", Pdf);
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                // The RxCoupon integration partner is flagged inactive in this context; the
                // SaveChanges inside NewVisitMedication then persists the flag together with the
                // medication.
                new ListIntegrationPartnerFactory(oc).FindObject(SystemGuid.ListIntegrationPartnerRxCouponUid).Inactive = true;
                Guid rvmUid = NewVisitMedication(oc, "Atorvastatin 40 mg", ndc);

                RxCouponDownloadResponseDto result = await root.GetInstance<IRxCouponService>().GetRxDocumentsAsync(oc, rvmUid, "jdoe");

                // Even when nothing is requested, the result still names the medication and
                // carries Guid.Empty as its form uid.
                Assert.False(result.IsAvailable);
                Assert.Equal(rvmUid, result.RelVisitMedicationUid);
                Assert.Equal(Guid.Empty, result.VisitEduFormUid);
            }
            // No request containing the NDC reached the stub, so the inactive partner stops the
            // call before any HTTP traffic.
            Assert.DoesNotContain(server.Coupons.Requests, r => r.ToString().Contains(ndc));
        }

        #endregion

        #region EKOS

        /// <summary>
        /// PartnerID and ClientID become path segments of every EKOS resource
        /// ("ekosapi/Patients/P1/C1"). TestMode true goes with the "TEST" environment asserted in
        /// PublishesAPatient. CorepointURL points the client at the shared stub.
        /// </summary>
        private EKOSIntegrationPartner Partner()
        {
            return new EKOSIntegrationPartner { PartnerID = "P1", ClientID = "C1", CorepointURL = server.BaseUrl, TestMode = true };
        }

        /// <summary>
        /// ForeignObjectUid is the uid of the entity being published; the Description values used
        /// here are "PATIENT", "PROVIDER", "GUARANTOR", "SUPERBILL" and "PatientDelete". Nothing is
        /// saved here; each caller saves.
        /// </summary>
        private static TransmissionOutbound NewTransmission(ObjectContext oc, Guid foreignObjectUid, string description)
        {
            TransmissionOutbound transmission = new TransmissionOutboundFactory(oc).CreateObject();
            transmission.TransmissionType = "EKOS";
            transmission.ForeignObjectUid = foreignObjectUid;
            transmission.Description = description;
            transmission.LastModifiedDate = new DateTime(2026, 3, 2, 10, 0, 0);
            transmission.LastModifiedByUid = Guid.NewGuid();
            return transmission;
        }

        private EkosRecord Published(TransmissionOutbound transmission)
        {
            // Records with a body are matched by MessageID, which must equal the transmission's
            // uid; body-less records, such as deletes, are matched by the last of their Segments
            // equalling the foreign object uid. Single throws unless the transmission produced
            // exactly one record on the shared stub.
            return server.Ekos.Records.Single(r => r.Body == null
                ? r.Segments.LastOrDefault() == transmission.ForeignObjectUid.ToString()
                : (string)r.Body["MessageID"] == transmission.TransmissionOutboundUid.ToString());
        }

        /// <summary>A patient with an RTF note and a Medicare Part B policy, and its transmission, saved.</summary>
        private static (Patient, TransmissionOutbound) NewEkosPatient(ObjectContext oc)
        {
            Patient patient = NewPatient(oc, "Paula", "Patient");
            // The patient's Address1 supplies the published Address1 "1 Main St".
            patient.Person.Address1Uid = NewAddress(oc).AddressUid;
            PatientNote note = new PatientNoteFactory(oc).CreateObject();
            note.PatientUid = patient.PersonUid;
            // The RTF note's control words and \par breaks are expected to flatten to the plain
            // text "Line one Line two" in the published Notes.
            note.Note = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0 Line one\par Line two\par}";
            note.CreatedDateTime = new DateTime(2026, 1, 5);
            PersonInsurancePlan plan = new PersonInsurancePlanFactory(oc).CreateObject();
            plan.InsurancePlanUid = Guid.NewGuid();
            // The view row is created under the plan's uid. Its name "Medicare Part B" and account
            // type "MB" are expected to publish as IsPartB and IsMedicare true, and
            // IsSubscriberSelf 1 as the boolean true.
            ViewEKOSInsuranceInformation policy = new ViewEKOSInsuranceInformationFactory(oc).CreateObject(plan.PersonInsurancePlanUid);
            policy.PersonUid = patient.PersonUid;
            policy.InsurancePlanUid = plan.InsurancePlanUid;
            policy.Name = "Medicare Part B";
            policy.AccountType = "MB";
            policy.PolicyNumber = "1EG4-TE5-MK72";
            policy.IsSubscriberSelf = 1;
            policy.SubscriberAddressUid = patient.Person.Address1Uid;
            // The transmission points at the patient's uid; the one SaveChanges below persists the
            // patient, note, policy and transmission together.
            TransmissionOutbound transmission = NewTransmission(oc, patient.PersonUid, "PATIENT");
            oc.SaveChanges();
            return (patient, transmission);
        }

        [Fact]
        public void PublishesAPatient()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                (Patient patient, TransmissionOutbound transmission) = NewEkosPatient(oc);

                // The service is constructed with the partner and the transmission uid, the value
                // Published later finds as MessageID. The tuple's CLR type picks which entity kind
                // is read and published for the uid.
                new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (patient.PersonUid, typeof(Patient)));

                EkosRecord record = Published(transmission);
                Assert.Equal("ekosapi/Patients/P1/C1", record.Resource);
                Assert.Equal("POST", record.Method);
                Assert.Equal("TEST", record.Environment);
                Assert.Equal(patient.PersonUid.ToString(), (string)record.Body["RemotePatientID"]);
                Assert.Equal(new DateTime(1980, 5, 17), (DateTime)record.Body["DOB"]);
                Assert.Equal("1 Main St", (string)record.Body["Address1"]);
                Assert.Equal("Line one Line two", (string)record.Body["Notes"][0]["Text"]);
                JToken policy = record.Body["Policies"].Single();
                Assert.Equal("1EG4-TE5-MK72", (string)policy["PolicyNumber"]);
                Assert.True((bool)policy["IsSubscriberSelf"]);
                Assert.True((bool)policy["ClientSystemPlan"]["IsPartB"]);
                Assert.True((bool)policy["ClientSystemPlan"]["IsMedicare"]);
            }
        }

        [Fact]
        public void PublishesAProvider()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                Provider provider = NewProvider(oc, "Pat", "Prescriber");
                // The UserPRM row made by NewProvider is deleted before publishing, and Active is
                // still expected to be true.
                new UserPRMFactory(oc).FindUnique("PersonUid", provider.PersonUid).Delete();
                ListSpecialty specialty = new ListSpecialtyFactory(oc).CreateObject();
                specialty.Name = "Family Medicine";
                provider.SpecialtyUid = specialty.SpecialtyUid;
                // The Medicaid number comes from a ClaimFormatValue of the Medicaid type for this
                // provider. No Medicare value is configured, so MedicareID is expected null.
                ClaimFormatValue medicaid = new ClaimFormatValueFactory(oc).CreateObject();
                medicaid.ProviderUid = provider.PersonUid;
                medicaid.ClaimFormatValueTypeUid = SystemGuid.MedicaidProviderIDClaimFormatValueTypeUid;
                medicaid.Value = "MCD-778";
                TransmissionOutbound transmission = NewTransmission(oc, provider.PersonUid, "PROVIDER");
                oc.SaveChanges();

                new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (provider.PersonUid, typeof(Provider)));

                EkosRecord record = Published(transmission);
                Assert.Equal("ekosapi/Providers/P1/C1", record.Resource);
                Assert.Equal(provider.PersonUid.ToString(), (string)record.Body["RemoteProviderID"]);
                Assert.True((bool)record.Body["Active"]);
                Assert.Equal("MCD-778", (string)record.Body["MedicaidID"]);
                Assert.Null((string)record.Body["MedicareID"]);
                Assert.Equal("Family Medicine", (string)record.Body["Taxonomy"]);
                // The DEA number is published as the first ID pair, named "DEA Number".
                Assert.Equal("DEA Number", (string)record.Body["ID1Name"]);
                Assert.Equal("AB1234563", (string)record.Body["ID1Value"]);
            }
        }

        [Fact]
        public void PublishesACorporateGuarantor()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                // A guarantor backed by a corporation, not a person, so the person-only fields are
                // expected as nulls.
                Corporation corporation = new CorporationFactory(oc).CreateObject();
                corporation.Name = "Acme Works";
                corporation.Email1 = "billing@acme.example";
                Address address = NewAddress(oc);
                address.Address2 = "Suite 4";
                corporation.AddressUid = address.AddressUid;
                AccountResponsibleParty party = new AccountResponsiblePartyFactory(oc).CreateObject();
                party.CorporationUid = corporation.CorporationUid;
                // The foreign object is the responsible party, not the corporation, and the type
                // passed to the service is AccountResponsibleParty to match.
                TransmissionOutbound transmission = NewTransmission(oc, party.AccountResponsiblePartyUid, "GUARANTOR");
                oc.SaveChanges();

                new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (party.AccountResponsiblePartyUid, typeof(AccountResponsibleParty)));

                EkosRecord record = Published(transmission);
                Assert.Equal("ekosapi/Guarantors/P1/C1", record.Resource);
                Assert.Equal("Acme Works", (string)record.Body["Name"]);
                Assert.Equal("1 Main St, Suite 4, Springfield, IL 62701", (string)record.Body["Address"]);
                Assert.Equal("billing@acme.example", (string)record.Body["Email"]);
                // Checking Type requires the key to be present with an explicit JSON null; a
                // missing key would make the indexer return null and .Type throw.
                Assert.Equal(JTokenType.Null, record.Body["RemotePatientID"].Type);
                Assert.Equal(JTokenType.Null, record.Body["DOB"].Type);
            }
        }

        [Fact]
        public void PublishesAClaimWithItsProceduresPostingsAndPreviousStatus()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                Patient patient = NewPatient(oc, "Cora", "Claim");
                patient.Person.Address1Uid = NewAddress(oc).AddressUid;
                Provider claiming = NewProvider(oc, "Carl", "Claiming");
                // The relation name "Self" is read back as the guarantor's Relation, and with the
                // party pointing at the patient, the procedure line is expected to report
                // IsGuarantorSelf true.
                ListRelationship self = new ListRelationshipFactory(oc).CreateObject();
                self.Name = "Self";
                AccountResponsibleParty party = new AccountResponsiblePartyFactory(oc).CreateObject();
                party.PersonUid = patient.PersonUid;
                Account account = new AccountFactory(oc).CreateObject();
                account.AccountResponsiblePartyUid = party.AccountResponsiblePartyUid;
                account.ResponsiblePartyRelationshipUid = self.RelationshipUid;
                PersonInsurancePlan plan = new PersonInsurancePlanFactory(oc).CreateObject();
                plan.InsurancePlanUid = Guid.NewGuid();
                AccountInsurance primary = new AccountInsuranceFactory(oc).CreateObject();
                primary.PersonInsurancePlanUid = plan.PersonInsurancePlanUid;
                ViewEKOSInsuranceInformation policy = new ViewEKOSInsuranceInformationFactory(oc).CreateObject(plan.PersonInsurancePlanUid);
                policy.PersonUid = patient.PersonUid;
                policy.InsurancePlanUid = plan.InsurancePlanUid;
                policy.Name = "Blue Plan";
                policy.AccountType = "BL";

                Superbill superbill = new SuperbillFactory(oc).CreateObject();
                superbill.PatientUid = patient.PersonUid;
                superbill.AccountUid = account.AccountUid;
                superbill.CurrentPrimaryAccountInsuranceUid = primary.AccountInsuranceUid;
                // The current status is ClaimVoidFailed, and the history row records the change
                // from Filed, the previous status in the test name. The procedure is expected to
                // publish with ProcedureStatusID 4 and Status 2.
                superbill.SuperbillStatusUid = SystemGuid.ListSuperbillStatus_ClaimVoidFailed;
                superbill.Notes = "Resubmit after void";
                SuperbillStatusHistory history = new SuperbillStatusHistoryFactory(oc).CreateObject();
                history.SuperbillUid = superbill.SuperbillUid;
                history.FromSuperbillStatusUid = SystemGuid.ListSuperbillStatus_Filed;
                history.ToSuperbillStatusUid = SystemGuid.ListSuperbillStatus_ClaimVoidFailed;
                history.ChangedDate = new DateTime(2026, 2, 1);
                // Liability 100 less distribution 60 less adjustment 10 leaves the
                // LiabilityBalance of 30. The claim is expected to publish Charge 100, Balance 30
                // and IsSettled false.
                AR_ViewSuperbillAggregate balances = new AR_ViewSuperbillAggregateFactory(oc).CreateObject(superbill.SuperbillUid);
                balances.Liability = 100m;
                balances.Distribution = 60m;
                balances.Adjustment = 10m;
                balances.LiabilityBalance = 30m;
                SuperbillAggregate aggregate = new SuperbillAggregateFactory(oc).CreateObject(superbill.SuperbillUid);
                aggregate.ClaimingProviderUid = claiming.PersonUid;
                aggregate.CurrentLiabilityOwner = 2;
                // Display orders 1 and 2 map to the claim's DX1 "E11.9" and DX2 "I10".
                foreach ((short order, string code) in new[] { ((short)1, "E11.9"), ((short)2, "I10") })
                {
                    SuperbillDiagnosis diagnosis = new SuperbillDiagnosisFactory(oc).CreateObject();
                    diagnosis.SuperbillUid = superbill.SuperbillUid;
                    diagnosis.DisplayOrder = order;
                    diagnosis.Code10 = code;
                }
                ListProcedure officeVisit = new ListProcedureFactory(oc).CreateObject();
                officeVisit.Code = "99213";
                ListServiceSite office = new ListServiceSiteFactory(oc).CreateObject();
                office.Name = "Main Office";
                // The batch's GLDate of 1 Feb is what the line publishes as DOP, not the
                // ServiceDateStart of 20 Jan.
                ARBatch batch = new ARBatchFactory(oc).CreateObject();
                batch.GLDate = new DateTime(2026, 2, 1);
                SuperbillProcedure line = new SuperbillProcedureFactory(oc).CreateObject();
                line.SuperbillUid = superbill.SuperbillUid;
                // The pointers refer to display order: pointer 1 = 2 selects "I10" as the line's
                // DX1, and pointer 2 = 3 matches no diagnosis, so the line's DX2 is expected null.
                line.DiagnosisPointer1 = 2;
                line.DiagnosisPointer2 = 3;
                line.ProcedureUid = officeVisit.ProcedureUid;
                line.ServiceSiteUid = office.ServiceSiteUid;
                line.ARBatchUid = batch.ARBatchUid;
                line.Units = 1;
                line.TotalAllowed = 85m;
                line.ServiceDateStart = new DateTime(2026, 1, 20);
                AR_ViewSuperbillProcedureAggregate lineBalances = new AR_ViewSuperbillProcedureAggregateFactory(oc).CreateObject(line.SuperbillProcedureUid);
                lineBalances.Liability = 100m;
                lineBalances.Distribution = 60m;
                // A distribution posting on the line. ClaimingProviderUid supplies the posting's
                // Provider.RemoteProviderID, and the payment fields below are the values the
                // publisher is expected to derive from these inputs.
                ViewEKOSPostingInformation posting = new ViewEKOSPostingInformationFactory(oc).CreateObject();
                posting.SuperbillProcedureUid = line.SuperbillProcedureUid;
                posting.EntryType = "DIST";
                posting.EkosPostingType = 1;
                posting.PaymentType = "Check";
                posting.CreditAmt = -60m;
                posting.CreditLiability = 2;
                posting.ClaimingProviderUid = claiming.PersonUid;
                posting.PostingDate = new DateTime(2026, 2, 10);
                TransmissionOutbound transmission = NewTransmission(oc, superbill.SuperbillUid, "SUPERBILL");
                oc.SaveChanges();

                new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (superbill.SuperbillUid, typeof(Superbill)));

                EkosRecord record = Published(transmission);
                // The claim resource path appends the patient uid and the claiming provider uid
                // after partner and client.
                Assert.Equal("ekosapi/Claims/P1/C1/" + patient.PersonUid + "/" + claiming.PersonUid, record.Resource);
                JObject claim = record.Body;
                Assert.Equal(100d, (double)claim["Charge"]);
                Assert.Equal(30d, (double)claim["Balance"]);
                Assert.False((bool)claim["IsSettled"]);
                Assert.Equal("E11.9", (string)claim["DX1"]);
                Assert.Equal("I10", (string)claim["DX2"]);
                Assert.Equal(plan.InsurancePlanUid.ToString(), (string)claim["PrimaryRemoteClientInsurancePlanID"]);
                Assert.Equal("Resubmit after void", (string)claim["Notes"][0]["Text"]);
                Assert.Equal(patient.PersonUid.ToString(), (string)claim["Guarantor"]["RemotePatientID"]);
                Assert.Equal("Self", (string)claim["Guarantor"]["Relation"]);
                JToken line0 = claim["Procedures"].Single();
                Assert.Equal("99213", (string)line0["CPTCode"]);
                Assert.Equal("Main Office", (string)line0["PlaceOfService"]);
                Assert.Equal(new DateTime(2026, 2, 1), (DateTime)line0["DOP"]);
                Assert.Equal("I10", (string)line0["DX1"]);
                Assert.Null((string)line0["DX2"]);
                Assert.True((bool)line0["IsGuarantorSelf"]);
                Assert.Equal(4, (int)line0["ProcedureStatusID"]);
                Assert.Equal(2, (int)line0["Status"]);
                // The plan with account type "BL" is expected to be flagged IsBCBS, and its name
                // is sent as PlanSentByClientSystem.
                Assert.True((bool)line0["Policy"]["ClientSystemPlan"]["IsBCBS"]);
                Assert.Equal("Blue Plan", (string)line0["PlanSentByClientSystem"]["Name"]);
                JToken payment = line0["Postings"].Single();
                Assert.Equal(1, (int)payment["PaymentMethod"]);
                Assert.Equal(3, (int)payment["PaymentSource"]);
                Assert.Equal(3, (int)payment["PaymentAlloctionType"]);
                Assert.Equal(claiming.PersonUid.ToString(), (string)payment["Provider"]["RemoteProviderID"]);
            }
        }

        [Fact]
        public void DeletesAPatientThatIsGone()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                // A uid with no patient behind it; the expected result is a DELETE with the uid
                // appended to the path.
                Guid gone = Guid.NewGuid();
                TransmissionOutbound transmission = NewTransmission(oc, gone, "PatientDelete");
                oc.SaveChanges();

                new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (gone, typeof(Patient)));

                // The delete record has no body, so Published matches it by its last segment, the
                // foreign uid.
                EkosRecord record = Published(transmission);
                Assert.Equal("DELETE", record.Method);
                Assert.Equal("ekosapi/Patients/P1/C1/" + gone, record.Resource);
            }
        }

        [Fact]
        public void SendsADefaultBirthdateAsNullInAnyCulture()
        {
            // The thread culture is saved first and restored in finally, so later tests on this
            // thread keep their culture even if an assertion fails.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                CompositionRoot root = TestRoot.Create();
                using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
                {
                    (Patient patient, TransmissionOutbound transmission) = NewEkosPatient(oc);
                    // A DateTime.MinValue birthdate is expected to publish as a JSON null DOB, not
                    // as a formatted minimum date.
                    patient.Person.Birthdate = (NeoDate)DateTime.MinValue;
                    oc.SaveChanges();

                    new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (patient.PersonUid, typeof(Patient)));

                    Assert.Equal(JTokenType.Null, Published(transmission).Body["DOB"].Type);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StopsRetryingWhenEkosRefusesTheRecord()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                (Patient patient, TransmissionOutbound transmission) = NewEkosPatient(oc);
                // The stub answers the next EKOS request with HTTP 400 and the given text, which
                // the service is expected to surface in the exception message after "Response from
                // corepoint - ".
                server.Ekos.FailNext(400, "Invalid patient");

                Exception refused = Assert.Throws<Exception>(() =>
                    new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (patient.PersonUid, typeof(Patient))));

                Assert.Equal("Response from corepoint - Invalid patient", refused.Message);
            }
            using (ObjectContext oc = root.DBContext.GetObjectContext("check"))
            {
                // A fresh context shows the attempt counter saved as 9 even though the call threw.
                // Single assumes this root's database holds only this one transmission.
                Assert.Equal(9, new TransmissionOutboundFactory(oc).FindAllObjects().Single().NumberOfTransmissionAttempts);
            }
        }

        [Fact]
        public void LeavesTheTransmissionForRetryOnAServerError()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("test"))
            {
                (Patient patient, TransmissionOutbound transmission) = NewEkosPatient(oc);
                // Same setup as the 400 case, but with a 500 response.
                server.Ekos.FailNext(500, "Engine restarting");

                Exception failed = Assert.Throws<Exception>(() =>
                    new EKOSService(Partner(), transmission.TransmissionOutboundUid).ProcessObjectInformation(oc, (patient.PersonUid, typeof(Patient))));

                Assert.Equal("Response from corepoint - Engine restarting", failed.Message);
            }
            using (ObjectContext oc = root.DBContext.GetObjectContext("check"))
            {
                // After a server error the saved attempt counter stays 0, in contrast to 9 after a
                // 400.
                Assert.Equal(0, new TransmissionOutboundFactory(oc).FindAllObjects().Single().NumberOfTransmissionAttempts);
            }
        }

        #endregion

        #region Refill responses

        /// <summary>
        /// Holds the uids of the rows NewRefill saves, so tests can reopen them in new contexts.
        /// User is a fresh Guid with no saved user row. RtpsTransaction is unique because the RTPS
        /// stub is shared.
        /// </summary>
        private sealed class Refill
        {
            public CompositionRoot Root;
            public Guid Patient, Provider, User = Guid.NewGuid(), Visit, Sig, Rvm, Message;
            public string RtpsTransaction = Unique("RTPS-");
        }

        /// <summary>
        /// A patient's visit with a medication queued for transmission to an e-prescribing pharmacy,
        /// and a refill request message (saved) whose one item is configured by item.
        /// </summary>
        private static Refill NewRefill(Action<Refill, XElement> item, int medid = 0, string fullTextSig = "Take 1 tablet daily")
        {
            // Each refill gets its own root; NewRefill, Send and the checks all open contexts from
            // it.
            Refill r = new Refill { Root = TestRoot.Create() };
            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("test"))
            {
                r.Patient = NewPatient(oc, "Rita", "Refill").PersonUid;
                r.Provider = NewProvider(oc, "Dora", "Doctor").PersonUid;
                Visit visit = new VisitFactory(oc).CreateObject();
                visit.PatientUid = r.Patient;
                visit.ProviderUid = r.Provider;
                r.Visit = visit.VisitUid;
                MasterPharmacy master = new MasterPharmacyFactory(oc).CreateObject();
                // This PharmacyID is expected as the SCRIPT To header of the response.
                master.PharmacyID = "1234567";
                master.ServiceLevelCode = 1;
                ListPharmacy pharmacy = new ListPharmacyFactory(oc).CreateObject();
                pharmacy.Name = "Corner Pharmacy";
                pharmacy.MasterPharmacyUid = master.MasterPharmacyUid;
                MedicationSIG sig = new MedicationSIGFactory(oc).CreateObject();
                sig.DrugName = "Lisinopril 10 mg";
                sig.NDC = "00093-1115-01";
                sig.FullTextSIG = fullTextSig;
                // medid defaults to 0; the controlled-substance test passes 424242 to match a
                // dispensable row with DEA class "2".
                sig.FDB_MEDID = medid;
                r.Sig = sig.MedicationSIGUid;
                RelVisitMedication rvm = new RelVisitMedicationFactory(oc).CreateObject();
                rvm.VisitUid = visit.VisitUid;
                rvm.MedicationSIGUid = sig.MedicationSIGUid;
                rvm.PharmacyUid = pharmacy.PharmacyUid;
                // The medication starts queued for transmission; the tests check how sending the
                // refill moves it on (Dispensed, Sent, or untouched when denied).
                rvm.eRxStatusUid = SystemGuid.eRxQueueForTransmissionStatusUid;
                r.Rvm = rvm.RelVisitMedicationUid;

                Message_Rx_Refill_Request msg = oc.CreateObject<Message_Rx_Refill_Request>();
                msg.PersonUid = r.Patient;
                msg.Header = "Refill request";
                r.Message = msg.MessageUid;
                // Values the tests read back: MessageID "PHARM-REQ-1" becomes RelatesToMessageID,
                // "ORIG-1" matches the original order in the changed-renewal test, and
                // AcceptRefillRequest 1 approves (tests set 0 to deny and 2 otherwise).
                XElement element = new XElement("RxRefillItem",
                    new XElement("RefillRequestSource", "RxChange"),
                    new XElement("RequestInfo", new XElement("MessageID", "PHARM-REQ-1"), new XElement("PrescriberOrderNumber", "ORIG-1")),
                    new XElement("ProviderUid", r.Provider),
                    new XElement("RelVisitMedicationUid", r.Rvm),
                    new XElement("AcceptRefillRequest", 1),
                    new XElement("SendCompletionToUserGuid", r.User),
                    new XElement("ConnectiveRxTransactionID", r.RtpsTransaction));
                // The item is placed under RxRefillItems before the callback runs, so the callback
                // can Remove it or reach siblings through Parent.
                XElement items = new XElement("RxRefillItems", element);
                item?.Invoke(r, element);
                // If the callback removed the only item, null is passed instead of the empty
                // wrapper, and XElement drops null content, leaving MessageRxRefillData without
                // items.
                msg.MessageDataXML.Set(new XElement("MessageRxRefillData", items.HasElements ? items : null).ToString());
                oc.SaveChanges();
            }
            return r;
        }

        private static void Send(Refill r)
        {
            // The message is loaded in its own context. Send never calls SaveChanges, so the
            // checks in a later fresh context depend on the service persisting its own changes.
            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("send"))
            {
                Message_Rx_Refill_Request msg = new MessageFactory(oc).FindObject(r.Message).Cast<Message_Rx_Refill_Request>();
                r.Root.GetInstance<IPrescribeClientService>().SendRxRefill(msg, r.Patient, r.User);
            }
        }

        private static TransmissionOutbound Transmission(ObjectContext oc, Guid foreignObjectUid, string type)
        {
            // SingleOrDefault gives null when no transmission of that type exists for the uid and
            // throws if there are several.
            return new TransmissionOutboundFactory(oc).Find("ForeignObjectUid = {0} AND TransmissionType = {1}", foreignObjectUid, type).SingleOrDefault();
        }

        private static XElement Response(TransmissionOutbound refres)
        {
            // Walks Body, RefillResponse and Response in the SCRIPT namespace; the single child's
            // local name is the response kind (Approved, Denied, ApprovedWithChanges,
            // DeniedNewPrescriptionToFollow).
            return XDocument.Parse(refres.RawMessage).Root.Element(Script + "Body").Element(Script + "RefillResponse").Element(Script + "Response").Elements().Single();
        }

        [Fact]
        public void SendsTheResponseToARefillRequest()
        {
            Refill r = NewRefill(null);

            Send(r);

            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                TransmissionOutbound refres = Transmission(oc, r.Message, "REFRES");
                Assert.Equal("Approved", Response(refres).Name.LocalName);
                XElement header = XDocument.Parse(refres.RawMessage).Root.Element(Script + "Header");
                Assert.Equal("PHARM-REQ-1", (string)header.Element(Script + "RelatesToMessageID"));
                Assert.Equal("1234567", (string)header.Element(Script + "To"));
                Assert.Equal("SPIDoctor", (string)header.Element(Script + "From"));

                RxRefillItem item = new MessageFactory(oc).FindObject(r.Message).Cast<Message_Rx_Refill_Request>().MessageDataXML.RxRefillItems.Single();
                // The item's PrescriberOrderNumber is replaced with the REFRES transmission uid in
                // "N" format, and the same uid is kept as OrderUid.
                Assert.Equal(refres.TransmissionOutboundUid.ToString("N"), item.PrescriberOrderNumber);
                Assert.Equal(refres.TransmissionOutboundUid, item.TransmissionInfo.OrderUid);
                Assert.Equal(r.User, item.SubmitByUid);

                RelVisitMedication rvm = new RelVisitMedicationFactory(oc).FindObject(r.Rvm);
                // An approved refill marks the medication prescribed and Dispensed with delivery
                // method "E", and a patient medication is linked back to this visit medication.
                Assert.True(rvm.Prescribed);
                Assert.Equal(RelVisitMedication.Statuss.Dispensed, rvm.Status);
                Assert.Equal("E", rvm.FormularyXML.DeliveryMethod);
                RelPatientMedication rpm = new RelPatientMedicationFactory(oc).FindFirst("PatientUid = {0} AND MedicationSIGUid = {1}", r.Patient, r.Sig);
                Assert.Equal(r.Rvm, rpm.RelVisitMedicationUid);

                Message completion = new MessageFactory(oc).FindFirst("ParentMessageUid = {0}", r.Message);
                // A completion message is created as a child of the request, addressed to the
                // submitting user.
                Assert.Equal("1 Refill(s) processed!  Please let the patient/pharmacy know.", completion.Header);
                Assert.Equal(SystemGuid.RxRefillResponseMessageSubType, completion.MessageSubTypeUid);
                Assert.Equal(r.User, completion.MessageUserMessage.Single().UserUid);
            }
            // Exactly one RTPS disposition is recorded under this item's transaction id, with the
            // value asserted.
            Assert.Equal("Deny", server.Rtps.Dispositions.Single(d => d.TransactionId == r.RtpsTransaction).Disposition);
        }

        [Fact]
        public void DeniesARefillWithoutTouchingTheMedication()
        {
            // AcceptRefillRequest 0 yields a Denied response, leaves the medication unprescribed
            // with no patient medication, and sends no RTPS disposition.
            Refill r = NewRefill((refill, item) => item.Element("AcceptRefillRequest").Value = "0");

            Send(r);

            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                Assert.Equal("Denied", Response(Transmission(oc, r.Message, "REFRES")).Name.LocalName);
                Assert.False(new RelVisitMedicationFactory(oc).FindObject(r.Rvm).Prescribed);
                Assert.Null(new RelPatientMedicationFactory(oc).FindFirst("PatientUid = {0}", r.Patient));
                Assert.Equal("1 Refill(s) denied!  Please let the patient/pharmacy know.", new MessageFactory(oc).FindFirst("ParentMessageUid = {0}", r.Message).Header);
            }
            Assert.DoesNotContain(server.Rtps.Dispositions, d => d.TransactionId == r.RtpsTransaction);
        }

        [Fact]
        public void RefusesAnAcceptedRefillWithoutItsMedication()
        {
            // An accepted item without RelVisitMedicationUid fails validation with the asserted
            // message, and no REFRES transmission is written.
            Refill r = NewRefill((refill, item) => item.Element("RelVisitMedicationUid").Remove());

            Exception refused = Assert.Throws<Exception>(() => Send(r));

            Assert.Equal("RxRefill does not validate:  An accepted refill needs the renewed medication.; ", refused.Message);
            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                Assert.Null(Transmission(oc, r.Message, "REFRES"));
            }
        }

        [Fact]
        public void ReportsAChangedRenewalAsApprovedWithChanges()
        {
            // The renewal's SIG says "Take 2 tablets daily", while the original order found under
            // "ORIG-1" below says "Take 1 tablet daily"; that difference goes with the
            // ApprovedWithChanges response.
            Refill r = NewRefill(null, fullTextSig: "Take 2 tablets daily");
            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("test"))
            {
                MedicationSIG sig = new MedicationSIGFactory(oc).CreateObject();
                sig.DrugName = "Lisinopril 10 mg";
                sig.NDC = "00093-1115-01";
                sig.FullTextSIG = "Take 1 tablet daily";
                Visit earlier = new VisitFactory(oc).CreateObject();
                earlier.PatientUid = r.Patient;
                RelVisitMedication original = new RelVisitMedicationFactory(oc).CreateObject();
                original.VisitUid = earlier.VisitUid;
                original.MedicationSIGUid = sig.MedicationSIGUid;
                original.eRxRequest.TransmissionInfo.OrderID = "ORIG-1";
                oc.SaveChanges();
            }

            Send(r);

            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                Assert.Equal("ApprovedWithChanges", Response(Transmission(oc, r.Message, "REFRES")).Name.LocalName);
                // The stored item's AcceptRefillRequest is rewritten from 1 to 2 after an approval
                // with changes.
                Assert.Equal(2, new MessageFactory(oc).FindObject(r.Message).Cast<Message_Rx_Refill_Request>().MessageDataXML.RxRefillItems.Single().AcceptRefillRequest);
            }
        }

        [Fact]
        public void DeniesAControlledSubstanceReplacementAndSendsANewPrescription()
        {
            // AcceptRefillRequest 2 together with a MEDID whose dispensable row has federal DEA
            // class "2" gives DeniedNewPrescriptionToFollow.
            Refill r = NewRefill((refill, item) => item.Element("AcceptRefillRequest").Value = "2", medid: 424242);
            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("test"))
            {
                ViewFindDispensable dispensable = new ViewFindDispensableFactory(oc).CreateObject();
                dispensable.MEDID = 424242;
                dispensable.FederalDEAClassCode = "2";
                oc.SaveChanges();
            }

            Send(r);

            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                TransmissionOutbound refres = Transmission(oc, r.Message, "REFRES");
                Assert.Equal("DeniedNewPrescriptionToFollow", Response(refres).Name.LocalName);
                Assert.True(new MessageFactory(oc).FindObject(r.Message).Cast<Message_Rx_Refill_Request>().MessageDataXML.RxRefillItems.Single().IsDenyWithNewForIllegalEPCSReplace);
                // A NEWRX transmission is also queued for the medication, whose RelatesToMessageID
                // is the REFRES uid and whose status becomes Sent.
                Assert.NotNull(Transmission(oc, r.Rvm, "NEWRX"));
                RelVisitMedication rvm = new RelVisitMedicationFactory(oc).FindObject(r.Rvm);
                Assert.Equal(refres.TransmissionOutboundUid.ToString("N"), rvm.eRxRequest.RelatesToMessageID);
                Assert.Equal(RelVisitMedication.Statuss.Sent, rvm.Status);
            }
        }

        [Fact]
        public void RecordsAManualRefillAndSubmitsItWithoutAResponse()
        {
            // A refill whose source is "Manual" sends no REFRES, but does submit a NEWRX and flags
            // the item as a non-electronic accept.
            Refill r = NewRefill((refill, item) => item.Element("RefillRequestSource").Value = "Manual");

            Send(r);

            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                Assert.Null(Transmission(oc, r.Message, "REFRES"));
                Assert.NotNull(Transmission(oc, r.Rvm, "NEWRX"));
                Assert.True(new MessageFactory(oc).FindObject(r.Message).Cast<Message_Rx_Refill_Request>().MessageDataXML.RxRefillItems.Single().IsNonElectronicAcceptResponse);
            }
        }

        [Fact]
        public void SendsNothingForARefillMessageWithoutItems()
        {
            // Removing the only item leaves a message with no items; sending it creates neither a
            // REFRES transmission nor a completion message.
            Refill r = NewRefill((refill, item) => item.Remove());

            Send(r);

            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                Assert.Null(Transmission(oc, r.Message, "REFRES"));
                Assert.Null(new MessageFactory(oc).FindFirst("ParentMessageUid = {0}", r.Message));
            }
        }

        [Fact]
        public void CompletesAWorkflowMessageOnceEveryItemIsProcessed()
        {
            // new XElement(item) copies the item, so the message holds two identical items naming
            // the same medication.
            Refill r = NewRefill((refill, item) => item.Parent.Add(new XElement(item)));
            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("send"))
            {
                Message_Rx_Refill_Request msg = new MessageFactory(oc).FindObject(r.Message).Cast<Message_Rx_Refill_Request>();
                IPrescribeClientService service = r.Root.GetInstance<IPrescribeClientService>();

                // The per-item overload takes the item and its index. After only the first of two
                // items, CompletedByUid is still empty; it is set to the user once the second is
                // processed.
                service.SendRxRefill(msg, msg.MessageDataXML.RxRefillItems[0], 0, true, r.Patient, r.User);
                Assert.Equal(Guid.Empty, msg.CompletedByUid);
                service.SendRxRefill(msg, msg.MessageDataXML.RxRefillItems[1], 1, true, r.Patient, r.User);
                Assert.Equal(r.User, msg.CompletedByUid);
                // Sending item 1 a second time must not add a REFRES, which the count of 2 below
                // confirms.
                service.SendRxRefill(msg, msg.MessageDataXML.RxRefillItems[1], 1, true, r.Patient, r.User);
                // This context is saved explicitly before the fresh "check" context counts the
                // REFRES transmissions.
                oc.SaveChanges();
            }
            using (ObjectContext oc = r.Root.DBContext.GetObjectContext("check"))
            {
                Assert.Equal(2, new TransmissionOutboundFactory(oc).Find("ForeignObjectUid = {0} AND TransmissionType = {1}", r.Message, "REFRES").Count);
            }
        }

        #endregion
    }
}
