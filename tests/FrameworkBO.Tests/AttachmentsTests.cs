/*
 * Tests several business-object services against a composition root from TestRoot.Create. The
 * services fill an eligibility request from the benefit segments of an X12 271, pick physical-exam
 * default findings, build chart-summary recipients and update record-disclosure audit status.
 * Others order drug histories, build attachment print parameters and type names, and make
 * attachments ready for output. Each test class builds its entities through their factories in
 * named object contexts of the root's DBContext, calls one service and asserts on what it returns
 * or changes. AttachmentOutputTests reuses the patient, attachment and visit helpers of
 * AttachmentPrintParametersTests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ApplicationServer;
using cyviRix.Framework.Context;
using cyviRix.Framework.Reporting;
using cyviRix.Framework.Util;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Util.DirectMail;
using cyviRix.FrameworkBO.Util.RxFDB;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.FNC;
using FrameworkBO.Util.AttachmentOutput;
using FrameworkBO.X12_270_271.Eligibility;
using Neo.Core;
using Neo.Framework;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// An eligibility request filled from the benefit segments of an X12 271 response, from the program's root on a
    /// request made through the code.
    /// </summary>
    public class EligibilityBenefitTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test gets its own root
        /// from TestRoot.Create.
        /// </summary>
        private readonly CompositionRoot root = TestRoot.Create();

        /// <summary>
        /// Wraps the concatenated EligibilityorBenefit fragments in one Loop2110 element and
        /// returns that element, the node that EligibilityorBenefit_XmlNodeList reads. Values are
        /// pasted in unescaped, so they must not hold XML markup characters, or LoadXml throws.
        /// </summary>
        private static XmlNode Loop2110(string benefits)
        {
            var document = new XmlDocument();
            document.LoadXml("<Loop2110>" + benefits + "</Loop2110>");
            return document.DocumentElement;
        }

        /// <summary>
        /// Builds one EligibilityorBenefit element, leaving out the child of each optional argument
        /// that is null so the parser sees it as absent rather than empty. For example Benefit("B",
        /// "98", amount: "40") yields information code B, ServiceTypeCode 98 and MonetaryAmount 40,
        /// in that order.
        /// </summary>
        private static string Benefit(string code, string serviceType = null, string amount = null, string percent = null, string timePeriod = null, string inPlan = null)
        {
            return "<EligibilityorBenefit><EligibilityorBenefitInformation>" + code + "</EligibilityorBenefitInformation>"
                + (serviceType == null ? "" : "<ServiceTypeCode>" + serviceType + "</ServiceTypeCode>")
                + (timePeriod == null ? "" : "<TimePeriodQualifier>" + timePeriod + "</TimePeriodQualifier>")
                + (amount == null ? "" : "<MonetaryAmount>" + amount + "</MonetaryAmount>")
                + (percent == null ? "" : "<Percent>" + percent + "</Percent>")
                + (inPlan == null ? "" : "<YesorNoInPlanNetworkIndicator>" + inPlan + "</YesorNoInPlanNetworkIndicator>")
                + "</EligibilityorBenefit>";
        }

        /// <summary>
        /// Makes an unsaved service type whose four flags steer the tracker for segments carrying
        /// its code. The copay flags choose which copay a B segment may fill, and EligibilityStatus
        /// decides whether its segments may set the request's status.
        /// </summary>
        private static ListEligibilityServiceType ServiceType(ObjectContext oc, bool copay, bool specialtyCopay, bool otherCopay, bool eligibilityStatus)
        {
            ListEligibilityServiceType serviceType = new ListEligibilityServiceTypeFactory(oc).CreateObject();
            serviceType.Copay = copay;
            serviceType.SpecialtyCopay = specialtyCopay;
            serviceType.OtherCopay = otherCopay;
            serviceType.EligibilityStatus = eligibilityStatus;
            return serviceType;
        }

        /// <summary>
        /// What the 271 reader does with each EB segment of loop 2110: B copays, A coinsurance and C deductibles (in or out of
        /// network by the indicator), any other code an eligibility status; the copays are put in order at the end.
        /// </summary>
        private static void Fill(EligibilityRequest request, XmlNode loop2110, IDictionary<string, ListEligibilityServiceType> serviceTypes)
        {
            // One tracker spans every segment of the loop, and ReorderCopayments runs on it
            // afterwards. The first-found rules and the copay order the tests expect therefore
            // depend on segments being fed in document order through this single instance.
            var tracker = new EligibilityRequestBenefitTracker(request);
            // The same log is handed to every tracker call, including the final reorder.
            WorkflowLog log = WorkflowLog.Create("271", 2);
            foreach (XmlNode benefit in EligibilityorBenefitXmlParser.EligibilityorBenefit_XmlNodeList(loop2110))
            {
                string serviceTypeCode = EligibilityorBenefitXmlParser.ServiceTypeCode(benefit);
                // A segment with no service type code, or with a code missing from the dictionary,
                // reaches the tracker with a null service type. The tests with an empty dictionary
                // feed every segment this way.
                ListEligibilityServiceType serviceType = serviceTypeCode != null && serviceTypes.ContainsKey(serviceTypeCode) ? serviceTypes[serviceTypeCode] : null;
                // Only the exact value Y counts as in network here. Yet segments without the
                // indicator element fill in-network fields in the tests below (the 1500
                // deductible, the 800 met amount), so the parser yields Y for them. An explicit N
                // sends A and C segments to the out-of-network fields.
                bool inPlan = EligibilityorBenefitXmlParser.InPlanNetworkIndicator(benefit) == "Y";
                // B, A and C each have their own case. Every other code goes to EligibilityStatus,
                // including codes with no matching status row.
                string code = EligibilityorBenefitXmlParser.EligibilityorBenefitInformation(benefit);
                switch (code)
                {
                    case "B":
                        // Copayment gets the service type, possibly null, and the copay as read. A
                        // value that is not a number, such as "abc", fills no copay field in the
                        // tests.
                        tracker.Copayment(serviceType, EligibilityorBenefitXmlParser.Copay(benefit), log);
                        break;
                    case "A":
                        // The tests expect "0.2" to become 20 and "30" to stay 30. A value that is
                        // not a number, such as "abc" or "n/a", leaves that network's coinsurance
                        // open for a later segment.
                        if (inPlan)
                            tracker.InNetworkCoinsurance(EligibilityorBenefitXmlParser.Percent(benefit), log);
                        else
                            tracker.OutNetworkCoinsurance(EligibilityorBenefitXmlParser.Percent(benefit), log);
                        break;
                    case "C":
                        // The amount is converted before the network split. In the tests an
                        // unconvertible "n/a" still uses up its time period, so a later valid
                        // amount of the same period is not taken.
                        decimal? amount = tracker.SafeConvertDecimal(EligibilityorBenefitXmlParser.Deductible(benefit));
                        // The time period qualifier picks the field. In the tests, 23 fills the
                        // deductible, 24 the met amount and 29 the remaining amount, each from the
                        // first segment of that period; 27 fills none of the asserted fields.
                        if (inPlan)
                            tracker.InPlanBenefit(EligibilityorBenefitXmlParser.TimePeriodQualifier(benefit), amount, log);
                        else
                            tracker.OutOfNetworkBenefit(EligibilityorBenefitXmlParser.TimePeriodQualifier(benefit), amount, log);
                        break;
                    default:
                        // A code with no status row, such as Z9 in the status test, does not stop
                        // a later segment from setting the status.
                        tracker.EligibilityStatus(code, serviceType, log);
                        break;
                }
            }
            // Runs once after the loop, so every B segment's copay has reached the tracker before
            // the copays are put in order.
            tracker.ReorderCopayments(log);
        }

        [Fact]
        public void FillsAnEligibilityRequestFromTheBenefitSegmentsOfA271()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("eligibility", true))
            {
                // Service type 30 may set the status, 98 may fill the primary and specialist
                // copays, and UC only the other copay.
                var serviceTypes = new Dictionary<string, ListEligibilityServiceType>
                {
                    { "30", ServiceType(oc, false, false, false, true) },
                    { "98", ServiceType(oc, true, true, false, false) },
                    { "UC", ServiceType(oc, false, false, true, false) }
                };
                EligibilityRequest request = new EligibilityRequestFactory(oc).CreateObject();
                // Expected trace: the 98 copays 40, 25 and 50 end as 25 primary and 50 specialist,
                // and UC's 75 as other. Coinsurance 0.2 with Y becomes 20 in network and 0.4 with
                // N becomes 40 out of network. The 1500 deductible without indicator and the 700
                // remaining with Y land in network; the 3000 with N lands out of network.
                XmlNode response = Loop2110(
                    Benefit("1", "30")
                    + Benefit("B", "98", amount: "40") + Benefit("B", "98", amount: "25") + Benefit("B", "UC", amount: "75") + Benefit("B", "98", amount: "50")
                    + Benefit("A", "30", percent: "0.2", inPlan: "Y") + Benefit("A", "30", percent: "0.4", inPlan: "N")
                    + Benefit("C", "30", amount: "1500", timePeriod: "23") + Benefit("C", "30", amount: "700", timePeriod: "29", inPlan: "Y")
                    + Benefit("C", "30", amount: "3000", timePeriod: "23", inPlan: "N"));

                Fill(request, response, serviceTypes);

                // The expected status is looked up by its ANSI code through the same context, so a
                // status row with code 1 must exist.
                Assert.Equal(new ListEligibilityStatusFactory(oc).FindFirst("ANSICode={0}", "1").EligibilityStatusUid, request.EligibilityStatusUid);
                Assert.Equal(25m, request.CopayPrimaryNull);
                Assert.Equal(50m, request.CopaySpecialistNull);
                Assert.Equal(75m, request.CopayOtherNull);
                Assert.Equal(20m, request.InNetworkCoinsuranceNull);
                Assert.Equal(40m, request.OutNetworkCoinsuranceNull);
                Assert.Equal(1500m, request.InNetworkDeductibleNull);
                Assert.Equal(700m, request.InNetworkRemainingNull);
                // No segment carries time period 24, so the met amount stays null.
                Assert.Null(request.InNetworkMetNull);
                Assert.Equal(3000m, request.OutNetworkDeductibleNull);
            }
        }

        [Fact]
        public void KeepsTheLowestCopayAsPrimaryTheHighestAsSpecialistAndTheFirstOtherOne()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("eligibility", true))
            {
                EligibilityRequest request = new EligibilityRequestFactory(oc).CreateObject();

                // With an empty dictionary every copay has a null service type. The expected other
                // copay, 45, is the first value that was neither below nor above every earlier
                // number when it came: 30, then 20 lower, 50 higher, then 45. "abc" is skipped,
                // and 20 and 60 end as primary and specialist.
                Fill(request, Loop2110(string.Concat(new[] { "30", "abc", "20", "50", "45", "60", "35" }.Select(copay => Benefit("B", amount: copay)))),
                    new Dictionary<string, ListEligibilityServiceType>());

                Assert.Equal(20m, request.CopayPrimaryNull);
                Assert.Equal(60m, request.CopaySpecialistNull);
                Assert.Equal(45m, request.CopayOtherNull);
            }
        }

        [Fact]
        public void SwapsAPrimaryCopayAboveTheSpecialistCopay()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("eligibility", true))
            {
                // 98 may fill only the primary copay and BZ only the specialist copay.
                var serviceTypes = new Dictionary<string, ListEligibilityServiceType>
                {
                    { "98", ServiceType(oc, true, false, false, false) },
                    { "BZ", ServiceType(oc, false, true, false, false) }
                };
                EligibilityRequest request = new EligibilityRequestFactory(oc).CreateObject();

                // The primary 40 lands above the specialist 20, so the reorder swaps them into
                // primary 20 and specialist 40. The second BZ copay of 10 is expected nowhere, and
                // the other copay stays empty.
                Fill(request, Loop2110(Benefit("B", "98", amount: "40") + Benefit("B", "BZ", amount: "20") + Benefit("B", "BZ", amount: "10")), serviceTypes);

                Assert.Equal(20m, request.CopayPrimaryNull);
                Assert.Equal(40m, request.CopaySpecialistNull);
                Assert.Null(request.CopayOtherNull);
            }
        }

        [Fact]
        public void TakesTheFirstKnownStatusOfAServiceTypeThatReportsStatus()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("eligibility", true))
            {
                var serviceTypes = new Dictionary<string, ListEligibilityServiceType>
                {
                    { "30", ServiceType(oc, false, false, false, true) },
                    { "98", ServiceType(oc, true, false, false, false) }
                };
                EligibilityRequest request = new EligibilityRequestFactory(oc).CreateObject();

                // Z9 under 30 finds no status row, and 1 under 98 comes from a service type
                // without the status flag. The 6 segment without a service type is therefore the
                // first that counts, and the later 1 under 30 does not replace it.
                Fill(request, Loop2110(Benefit("Z9", "30") + Benefit("1", "98") + Benefit("6") + Benefit("1", "30")), serviceTypes);

                Assert.Equal(new ListEligibilityStatusFactory(oc).FindFirst("ANSICode={0}", "6").EligibilityStatusUid, request.EligibilityStatusUid);
            }
        }

        [Fact]
        public void TakesTheFirstCoinsuranceOfEachNetworkThatIsANumber()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("eligibility", true))
            {
                EligibilityRequest request = new EligibilityRequestFactory(oc).CreateObject();

                // "abc" is not a number, so in network stays open for 0.1 with Y, giving 10. Out
                // of network skips n/a, takes 30 and ignores the later 0.5.
                Fill(request, Loop2110(Benefit("A", percent: "abc") + Benefit("A", percent: "0.1", inPlan: "Y")
                    + Benefit("A", percent: "n/a", inPlan: "N") + Benefit("A", percent: "30", inPlan: "N") + Benefit("A", percent: "0.5", inPlan: "N")), new Dictionary<string, ListEligibilityServiceType>());

                Assert.Equal(10m, request.InNetworkCoinsuranceNull);
                Assert.Equal(30m, request.OutNetworkCoinsuranceNull);
            }
        }

        [Fact]
        public void MapsDeductibleTimePeriodsOntoMetRemainingAndDeductibleOnce()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("eligibility", true))
            {
                EligibilityRequest request = new EligibilityRequestFactory(oc).CreateObject();

                // In network, the first 24 gives 800 and the second is ignored, and 29 gives 700.
                // The n/a of period 23 uses up the deductible, so the later 1500 is not taken and
                // the deductible stays null. Out of network only the 250 of period 24 arrives, so
                // only the met amount is set.
                Fill(request, Loop2110(Benefit("C", amount: "800", timePeriod: "24") + Benefit("C", amount: "900", timePeriod: "24")
                    + Benefit("C", amount: "700", timePeriod: "29") + Benefit("C", amount: "n/a", timePeriod: "23") + Benefit("C", amount: "1500", timePeriod: "23")
                    + Benefit("C", amount: "99", timePeriod: "27") + Benefit("C", amount: "250", timePeriod: "24", inPlan: "N")),
                    new Dictionary<string, ListEligibilityServiceType>());

                Assert.Equal(800m, request.InNetworkMetNull);
                Assert.Equal(700m, request.InNetworkRemainingNull);
                Assert.Null(request.InNetworkDeductibleNull);
                Assert.Equal(250m, request.OutNetworkMetNull);
                Assert.Null(request.OutNetworkRemainingNull);
                Assert.Null(request.OutNetworkDeductibleNull);
            }
        }
    }

    /// <summary>
    /// The physical-exam default findings of a template for a clinic center and provider (PEUtilities), from the program's
    /// root on findings made through the code.
    /// </summary>
    public class PhysicalExamDefaultsTests
    {
        private readonly CompositionRoot root = TestRoot.Create();
        /// <summary>
        /// A new template per test instance, so findings created by other tests do not match this
        /// template in the lookups.
        /// </summary>
        private readonly Guid template = Guid.NewGuid();
        private readonly Guid parentSystem;
        private readonly Guid system;
        /// <summary>
        /// The clinic and provider uids serve only as keys in override XML and as lookup arguments;
        /// no rows are made for them.
        /// </summary>
        private readonly Guid clinic = Guid.NewGuid();
        private readonly Guid provider = Guid.NewGuid();

        /// <summary>
        /// Field initializers run before this body, so root is ready when System saves the two
        /// systems. The first is a top-level system of the template with parent Guid.Empty; the
        /// second is its child, where findings go by default.
        /// </summary>
        public PhysicalExamDefaultsTests()
        {
            parentSystem = System(template, Guid.Empty);
            system = System(template, parentSystem);
        }

        /// <summary>
        /// Builds override XML with one Override element for the uid. For example Overrides(clinic,
        /// "DefaultFlag=\"1\"") yields an Override whose Uid is the clinic's Guid in the default D
        /// format and whose DefaultFlag is 1. The attributes are pasted in as written.
        /// </summary>
        private static string Overrides(Guid uid, string attributes)
        {
            return "<Overrides><Override Uid=\"" + uid + "\" " + attributes + "/></Overrides>";
        }

        /// <summary>
        /// Each system is saved and its context disposed before the uid is returned, so later
        /// lookups through root.DBContext can find it.
        /// </summary>
        private Guid System(Guid templateUid, Guid parentSystemUid)
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("pe", true))
            {
                PESystem peSystem = new PESystemFactory(oc).CreateObject();
                peSystem.PETemplateUid = templateUid;
                peSystem.ParentSystemUid = parentSystemUid;
                oc.SaveChanges();
                return peSystem.PESystemUid;
            }
        }

        /// <summary>A default finding of a symptom of the system (the template's, unless given), shown everywhere, changed by <paramref name="set"/>.</summary>
        private Guid Finding(Action<PEDescription> set = null, Guid? systemUid = null)
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("pe", true))
            {
                PESymptom symptom = new PESymptomFactory(oc).CreateObject();
                // Without systemUid the finding goes under the template's child system.
                symptom.PESystemUid = systemUid ?? system;
                PEDescription finding = new PEDescriptionFactory(oc).CreateObject();
                finding.PESymptomUid = symptom.PESymptomUid;
                // Every finding starts as a default. The set action runs after this line and
                // before the save, so it can clear the flag or add overrides, gender, age group or
                // Inactive.
                finding.DefaultFlag = true;
                set?.Invoke(finding);
                oc.SaveChanges();
                return finding.PEDescriptionUid;
            }
        }

        private List<Guid> Defaults(Guid gender, Guid ageGroup, Guid parentSystemUid, Guid systemUid)
        {
            // Asks PEUtilities for the defaults of this class's template, clinic and provider,
            // with the given gender, age group and systems. The second test shows that Guid.Empty
            // for these widens the lookup.
            EntityObjectSerializer serializer = root.GetInstance<PEUtilities>()
                .GetPEDefaults((DBContext)root.DBContext, gender, ageGroup, clinic, provider, template, parentSystemUid, systemUid);
            // The serializer's data is read through its ISerializable implementation, whose Rows
            // entry holds the rows as XML.
            var info = new SerializationInfo(typeof(EntityObjectSerializer), new FormatterConverter());
            ((ISerializable)serializer).GetObjectData(info, new StreamingContext(StreamingContextStates.All));
            // Every element named PEDescriptionUid, in any namespace, is read as a Guid. The tests
            // sort both sides, so the row order is not relied on.
            return XDocument.Parse(info.GetString("Rows")).Descendants().Where(e => e.Name.LocalName == "PEDescriptionUid").Select(e => Guid.Parse(e.Value)).ToList();
        }

        [Fact]
        public void GetsTheDefaultFindingsOfATemplateSystemForAClinicAndProvider()
        {
            Guid shown = Finding();
            Finding(f => f.DefaultFlag = false);
            // A non-default finding whose clinic override sets DefaultFlag 1 is expected among the
            // defaults.
            Guid clinicDefault = Finding(f => { f.DefaultFlag = false; f.ClinicCenterOverride = Overrides(clinic, "DefaultFlag=\"1\""); });
            // A provider override with Hide true drops a finding that is a default.
            Finding(f => f.ProviderOverride = Overrides(provider, "Hide=\"true\""));
            // An inactive default finding is dropped.
            Finding(f => f.Inactive = true);
            // A default finding in a system of another template stays out.
            Finding(systemUid: System(Guid.NewGuid(), Guid.Empty));

            // Guid.Empty for gender and age group, so neither filters.
            List<Guid> defaults = Defaults(Guid.Empty, Guid.Empty, parentSystem, system);

            // Only the plain default and the clinic-marked finding remain.
            Assert.Equal(new[] { shown, clinicDefault }.OrderBy(u => u), defaults.OrderBy(u => u));
        }

        [Fact]
        public void KeepsFindingsOfTheGenderAndAgeGroupOrOfNoneAndWidensToEverySystemWhenNoneIsGiven()
        {
            Guid female = Guid.NewGuid();
            Guid adult = Guid.NewGuid();
            Guid anyone = Finding();
            Guid women = Finding(f => f.GenderUid = female);
            Guid adults = Finding(f => f.AgeGroupUid = adult);
            // Findings of another gender and of another age group.
            Guid men = Finding(f => f.GenderUid = Guid.NewGuid());
            Guid children = Finding(f => f.AgeGroupUid = Guid.NewGuid());
            // A finding in a sibling system under the same parent.
            Guid otherSystem = Finding(systemUid: System(template, parentSystem));

            // With a gender and an age group given, findings of those or of neither are kept.
            // Other genders, other age groups and the sibling system's finding are dropped.
            Assert.Equal(new[] { anyone, women, adults }.OrderBy(u => u), Defaults(female, adult, parentSystem, system).OrderBy(u => u));
            // With all four arguments Guid.Empty, every finding of the template is returned,
            // including the sibling system's.
            Assert.Equal(new[] { anyone, women, adults, men, children, otherSystem }.OrderBy(u => u), Defaults(Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty).OrderBy(u => u));
        }
    }

    /// <summary>The recipients a chart summary is sent to (SummaryRecipientProvider).</summary>
    public class SummaryRecipientTests
    {
        private readonly CompositionRoot root = TestRoot.Create();

        [Fact]
        public void ARecipientGetsACompleteChartSummaryWhoseDocumentsAreCcdExports()
        {
            Guid provider = Guid.NewGuid();
            Guid relationship = Guid.NewGuid();

            // The third argument sets IsMedicalServicesProvider.
            var recipient = new SummaryRecipientProvider(provider, relationship, true);
            var document = new SummaryFormattingCDADocument { IsCDA = true, Name = "Summary of care" };
            // The test never sets the document's AttachmentTypeUid, yet it is expected to name the
            // CCD export type.
            recipient.FormattingCDADocumentList.Add(document);

            Assert.Equal(provider, recipient.RecipientProviderUid);
            Assert.Equal(relationship, recipient.PatientProviderRelationshipUid);
            Assert.True(recipient.IsMedicalServicesProvider);
            // A new recipient's disclosure reason is the complete chart summary, and its
            // attachment group list starts empty.
            Assert.Equal(SystemGuid.ListDisclosureReasonCompleteChartSummary, recipient.DisclosureReasonUid);
            Assert.Empty(recipient.RelAttachmentGroupUidList);
            using (ObjectContext oc = root.DBContext.GetObjectContext("summary", true))
            {
                // The type is found through a separate context by the uid the document holds, so
                // that attachment type row must exist.
                Assert.Equal("CCD Data Exchange Export", new ListAttachmentTypeFactory(oc).FindObject(recipient.FormattingCDADocumentList.Single().AttachmentTypeUid).Name);
            }
        }
    }

    /// <summary>A record-disclosure audit's status moved in step with its Direct mail transmission (RecordDisclosureAuditUpdater).</summary>
    public class DisclosureAuditTests
    {
        private readonly CompositionRoot root = TestRoot.Create();

        /// <summary>
        /// Control XML whose Identifier names the audit; the updater finds the audit by this uid.
        /// </summary>
        private static string ControlXml(Guid auditUid)
        {
            return "<DirectMailMessage><Identifier><RecordDisclosureAuditUid>" + auditUid + "</RecordDisclosureAuditUid></Identifier></DirectMailMessage>";
        }

        /// <summary>
        /// Reads the status through a new context, so it reflects only what was saved, not the
        /// objects held by a test's open context.
        /// </summary>
        private RecordDisclosureAuditBase.Statuss StoredStatus(Guid auditUid)
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("check", true))
            {
                return new RecordDisclosureAuditFactory(oc).FindObject(auditUid).Status;
            }
        }

        [Fact]
        public void SetsTheStatusOfTheAuditTheTransmissionNamesWithoutSaving()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("directmail", true))
            {
                RecordDisclosureAudit audit = new RecordDisclosureAuditFactory(oc).CreateObject();
                TransmissionOutbound transmission = new TransmissionOutboundFactory(oc).CreateObject();
                transmission.TransmissionType = "DirectMail";
                transmission.TransmissionControlXML = ControlXml(audit.RecordDisclosureAuditUid);
                // Saves the audit in its initial status, which the asserts require to differ from
                // OpenDisclosure, together with the transmission.
                oc.SaveChanges();

                // The updater changes the audit object held by oc in memory.
                root.GetInstance<RecordDisclosureAuditUpdater>().UpdateStatusFromTransmissionOutboundRecord(transmission, RecordDisclosureAuditBase.Statuss.OpenDisclosure);

                Assert.Equal(RecordDisclosureAuditBase.Statuss.OpenDisclosure, audit.Status);
                // Before the save the stored row still has the old status, and after
                // oc.SaveChanges it has the new one, so saving is left to the caller.
                Assert.NotEqual(RecordDisclosureAuditBase.Statuss.OpenDisclosure, StoredStatus(audit.RecordDisclosureAuditUid));
                oc.SaveChanges();
                Assert.Equal(RecordDisclosureAuditBase.Statuss.OpenDisclosure, StoredStatus(audit.RecordDisclosureAuditUid));
            }
        }

        [Fact]
        public void LeavesAuditsAloneWhenTheTransmissionNamesNoneItCanFind()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("directmail", true))
            {
                RecordDisclosureAudit audit = new RecordDisclosureAuditFactory(oc).CreateObject();
                oc.SaveChanges();
                var updater = root.GetInstance<RecordDisclosureAuditUpdater>();

                // None of these control XMLs names an audit that can be found: null, empty,
                // another message type carrying the audit uid under another element, an Identifier
                // without uid, and an unknown uid. None of them may throw or touch the audit.
                foreach (string control in new[] { null, "", "<RxRefill><MessageUid>" + audit.RecordDisclosureAuditUid + "</MessageUid></RxRefill>",
                    "<DirectMailMessage><Identifier /></DirectMailMessage>", ControlXml(Guid.NewGuid()) })
                {
                    TransmissionOutbound transmission = new TransmissionOutboundFactory(oc).CreateObject();
                    // TransmissionType is left unset here.
                    transmission.TransmissionControlXML = control;
                    updater.UpdateStatusFromTransmissionOutboundRecord(transmission, RecordDisclosureAuditBase.Statuss.OpenDisclosure);
                }
                // A null transmission is accepted without an exception as well.
                updater.UpdateStatusFromTransmissionOutboundRecord(null, RecordDisclosureAuditBase.Statuss.OpenDisclosure);

                // The audit, saved in its initial status, still has it.
                Assert.NotEqual(RecordDisclosureAuditBase.Statuss.OpenDisclosure, audit.Status);
            }
        }
    }

    /// <summary>A patient's drug history put in order (DrugHistoryListSortCompare), on medications made through the code.</summary>
    public class DrugHistoryOrderTests
    {
        private readonly CompositionRoot root = TestRoot.Create();

        /// <summary>
        /// All dates are relative to today, so which medications count as active and which as
        /// stopped stays the same whenever the tests run. In the first test a stop date after today
        /// counts as active.
        /// </summary>
        private static DateTime Today => DateTime.Today;

        /// <summary>
        /// Builds an unsaved patient medication on a new SIG with name, MEDID and overall dates,
        /// plus one SIG detail with a fixed frequency. Route, strength and units are set only when
        /// a route is given. With deleted, a prescription for the same SIG marked IsDelete is
        /// linked, and the sort ranks it like a stopped drug.
        /// </summary>
        private static RelPatientMedication Medication(ObjectContext oc, string drugName, int medId, DateTime? start, DateTime? stop,
            string route = null, string strength = null, string units = null, bool deleted = false)
        {
            MedicationSIG sig = new MedicationSIGFactory(oc).CreateObject();
            sig.DrugName = drugName;
            sig.FDB_MEDID = medId;
            sig.OverallStartDate = start;
            sig.OverallStopDate = stop;
            if (route != null)
            {
                sig.Route = route;
                sig.Strength = strength;
                sig.StrengthUnits = units;
            }
            SIGDetail detail = new SIGDetailFactory(oc).CreateObject();
            detail.MedicationSIGUid = sig.MedicationSIGUid;
            detail.Frequency = "twice a day";
            RelPatientMedication medication = new RelPatientMedicationFactory(oc).CreateObject();
            medication.MedicationSIGUid = sig.MedicationSIGUid;
            if (deleted)
            {
                RelVisitMedication prescription = new RelVisitMedicationFactory(oc).CreateObject();
                prescription.MedicationSIGUid = sig.MedicationSIGUid;
                prescription.IsDelete = true;
                medication.RelVisitMedicationUid = prescription.RelVisitMedicationUid;
            }
            return medication;
        }

        /// <summary>
        /// Saves all new rows before sorting. It then sorts the arguments in reverse order, so the
        /// result cannot merely echo the input. ArrayList.Sort takes the comparer as a non-generic
        /// IComparer and is not stable, so each expected order must follow from the comparer alone.
        /// </summary>
        private List<RelPatientMedication> Sorted(ObjectContext oc, params RelPatientMedication[] medications)
        {
            oc.SaveChanges();
            var list = new ArrayList(Enumerable.Reverse(medications).ToArray());
            list.Sort(root.GetInstance<DrugHistoryListSortCompare>());
            return list.Cast<RelPatientMedication>().ToList();
        }

        [Fact]
        public void OrdersADrugHistoryByDrugThenActiveBeforeStoppedThenLatestStopFirst()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("drughistory", true))
            {
                RelPatientMedication lisinopril = Medication(oc, "Lisinopril", 200, Today.AddDays(-100), null, "oral", "10", "mg");
                RelPatientMedication longAgo = Medication(oc, "Amoxicillin", 100, Today.AddDays(-400), Today.AddDays(-390), "oral", "500", "mg");
                RelPatientMedication lastMonth = Medication(oc, "Amoxicillin", 100, Today.AddDays(-30), Today.AddDays(-20), "oral", "500", "mg");
                // Stops after today, so it is still active.
                RelPatientMedication current = Medication(oc, "Amoxicillin", 100, Today.AddDays(-5), Today.AddDays(5), "oral", "500", "mg");

                // The Amoxicillin group comes before Lisinopril. Inside it the active drug leads,
                // then the stopped ones with the later stop, 20 days ago, before the earlier stop,
                // 390 days ago.
                Assert.Equal(new[] { current, lastMonth, longAgo, lisinopril }, Sorted(oc, lisinopril, longAgo, lastMonth, current));
                // The description joins drug name, route, strength, units and the first detail's
                // frequency with single spaces.
                Assert.Equal("Amoxicillin oral 500 mg twice a day", DrugHistoryListSortCompare.DrugDescription(current.MedicationSIG.FirstSIGDetail, true));
            }
        }

        [Fact]
        public void GroupsByProductIgnoringCaseAndCountsDeletedDrugsAsStopped()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("drughistory", true))
            {
                // Same name as the others when case is ignored, but MEDID 301, and active.
                RelPatientMedication otherProduct = Medication(oc, "Aspirin", 301, Today.AddDays(-3), null);
                RelPatientMedication stopped = Medication(oc, "aspirin", 300, Today.AddDays(-60), Today.AddDays(-10));
                // No stop date, but a deleted prescription.
                RelPatientMedication deleted = Medication(oc, "ASPIRIN", 300, Today.AddDays(-2), null, deleted: true);
                RelPatientMedication active = Medication(oc, "Aspirin", 300, Today.AddDays(-90), null);

                // The three MEDID 300 drugs stay together whatever the case of their names, and
                // the active 301 drug comes after them, so grouping outranks being active. Inside
                // the group the deleted drug ranks after the active one and before the one stopped
                // ten days ago.
                Assert.Equal(new[] { active, deleted, stopped, otherProduct }, Sorted(oc, otherProduct, stopped, deleted, active));
            }
        }

        [Fact]
        public void PutsTheLaterStartFirstOnTheSameStopAndOrdersFreeTextSigsByTheirText()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("drughistory", true))
            {
                // Both Metformin entries stop on the same day and differ only in start.
                RelPatientMedication earlier = Medication(oc, "Metformin", 400, Today.AddDays(-50), Today.AddDays(-5));
                RelPatientMedication later = Medication(oc, "Metformin", 400, Today.AddDays(-20), Today.AddDays(-5));
                // Free-text medications carry only FullTextSIG: no drug name, MEDID or SIG detail.
                RelPatientMedication zinc = new RelPatientMedicationFactory(oc).CreateObject();
                MedicationSIG zincSig = new MedicationSIGFactory(oc).CreateObject();
                zincSig.FullTextSIG = "Zinc lozenges as needed";
                zinc.MedicationSIGUid = zincSig.MedicationSIGUid;
                RelPatientMedication acetaminophen = new RelPatientMedicationFactory(oc).CreateObject();
                MedicationSIG acetaminophenSig = new MedicationSIGFactory(oc).CreateObject();
                acetaminophenSig.FullTextSIG = "Acetaminophen 500 mg as needed";
                acetaminophen.MedicationSIGUid = acetaminophenSig.MedicationSIGUid;

                // On the same stop date, the start 20 days ago comes before the start 50 days ago.
                // The free-text entries sort by their text among the drug names: Acetaminophen,
                // Metformin, Zinc.
                Assert.Equal(new[] { acetaminophen, later, earlier, zinc }, Sorted(oc, zinc, earlier, later, acetaminophen));
            }
        }
    }

    /// <summary>
    /// The header and footer parameters of an attachment's output (AttachmentPrintParameters), on attachments, groups,
    /// visits and patients made through the code.
    /// </summary>
    public class AttachmentPrintParametersTests
    {
        /// <summary>
        /// Headers are expected to show this date month first, with dashes.
        /// </summary>
        private static readonly DateTime ServiceDate = new DateTime(2024, 3, 7);

        private readonly CompositionRoot root = TestRoot.Create();

        /// <summary>
        /// Used by AttachmentOutputTests as well. A null mrn leaves the MRN part out of headers.
        /// </summary>
        internal static Patient NewPatient(ObjectContext oc, string first, string last, string mrn = null)
        {
            Patient patient = ChartData.NewPatient(oc, first, last);
            patient.MedicalRecordNumber = mrn;
            return patient;
        }

        /// <summary>An attachment in a group that is linked (when <paramref name="link"/> is given) to what link sets.</summary>
        internal static Attachment NewAttachment(ObjectContext oc, PrintingOptions options, Action<RelAttachmentGroup> link = null)
        {
            // Every attachment gets its own group. A link row is made only when link is given, and
            // link decides whether the group points at a visit, a person or a responsible party.
            AttachmentGroup group = new AttachmentGroupFactory(oc).CreateObject();
            if (link != null)
            {
                RelAttachmentGroup rel = new RelAttachmentGroupFactory(oc).CreateObject();
                rel.AttachmentGroupUid = group.AttachmentGroupUid;
                link(rel);
            }
            Attachment attachment = new AttachmentFactory(oc).CreateObject();
            attachment.AttachmentGroupUid = group.AttachmentGroupUid;
            attachment.PrintingOptions = options;
            return attachment;
        }

        internal static Guid NewVisit(ObjectContext oc, Patient patient, DateTime date)
        {
            Visit visit = new VisitFactory(oc).CreateObject();
            visit.PatientUid = patient.PersonUid;
            // The explicit cast turns the date into a NeoDate.
            visit.VisitDate = (NeoDate)date;
            return visit.VisitUid;
        }

        /// <summary>
        /// Flattens the parameters to key=value in the collection's key order. The asserts compare
        /// arrays, so they check both which keys are present and their order: PrintedBy, Header,
        /// PatientUid.
        /// </summary>
        private static string[] Pairs(NameValueCollection parameters)
        {
            return parameters.AllKeys.Select(key => key + "=" + parameters[key]).ToArray();
        }

        [Fact]
        public void BuildsThePrintParametersOfAnAttachmentFromItsFlagsAndItsVisit()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("print", true))
            {
                Patient jane = NewPatient(oc, "Jane", "Doe", "123");
                Attachment attachment = NewAttachment(oc, PrintingOptions.HEADER | PrintingOptions.FOOTER, rel => rel.VisitUid = NewVisit(oc, jane, ServiceDate));
                oc.SaveChanges();

                NameValueCollection parameters = AttachmentPrintParameters.Create(attachment, jane, "Dr. Ann Lee");

                // The header has last name, first name, the MRN in parentheses, then "Date of
                // service" and the visit's date. PrintedBy holds the name passed in.
                Assert.Equal(new[] { "PrintedBy=Dr. Ann Lee", "Header=Doe, Jane (MRN 123) Date of service 03-07-2024", "PatientUid=" + jane.PersonUid }, Pairs(parameters));
            }
        }

        [Fact]
        public void FillsTheHeaderForTheHeaderFlagAndWhoPrintedForTheFooterFlag()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("print", true))
            {
                Patient jane = NewPatient(oc, "Jane", "Doe");

                // Header flag only: PrintedBy is present but empty.
                Assert.Equal(new[] { "PrintedBy=", "Header=Doe, Jane", "PatientUid=" + jane.PersonUid },
                    Pairs(AttachmentPrintParameters.Create(NewAttachment(oc, PrintingOptions.HEADER), jane, "Dr. Ann Lee")));
                // Footer flag only: Header is present but empty.
                Assert.Equal(new[] { "PrintedBy=Dr. Ann Lee", "Header=", "PatientUid=" + jane.PersonUid },
                    Pairs(AttachmentPrintParameters.Create(NewAttachment(oc, PrintingOptions.FOOTER), jane, "Dr. Ann Lee")));
                // No flags and no patient: both keys are empty and there is no PatientUid key at
                // all.
                Assert.Equal(new[] { "PrintedBy=", "Header=" }, Pairs(AttachmentPrintParameters.Create(NewAttachment(oc, 0), null, "Dr. Ann Lee")));
            }
        }

        [Fact]
        public void NamesThePersonTheAttachmentsGroupBelongsToWhenNoPatientIsGiven()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("print", true))
            {
                const PrintingOptions both = PrintingOptions.HEADER | PrintingOptions.FOOTER;
                Patient rick = NewPatient(oc, "Rick", "Roe");
                Patient pam = NewPatient(oc, "Pam", "Poe");
                // A responsible party whose person is the second patient; the header shows that
                // person's name.
                AccountResponsibleParty pamAsParty = new AccountResponsiblePartyFactory(oc).CreateObject();
                pamAsParty.PersonUid = pam.PersonUid;
                Person guarantor = new PersonFactory(oc).CreateObject();
                guarantor.LastName = "Guarantor";
                // A party with a ReportCaption; the header shows the caption, not its person's
                // last name.
                AccountResponsibleParty family = new AccountResponsiblePartyFactory(oc).CreateObject();
                family.PersonUid = guarantor.PersonUid;
                family.ReportCaption = "Poe Family";
                oc.SaveChanges();

                // With no patient passed in, the name comes from the group's link, here a person
                // linked directly.
                Assert.Equal("Roe, Rick", AttachmentPrintParameters.Create(NewAttachment(oc, both, rel => rel.PersonUid = rick.PersonUid), null, "Dr")["Header"]);
                Assert.Equal("Poe, Pam", AttachmentPrintParameters.Create(NewAttachment(oc, both, rel => rel.AccountResponsiblePartyUid = pamAsParty.AccountResponsiblePartyUid), null, "Dr")["Header"]);
                Assert.Equal("Poe Family", AttachmentPrintParameters.Create(NewAttachment(oc, both, rel => rel.AccountResponsiblePartyUid = family.AccountResponsiblePartyUid), null, "Dr")["Header"]);
                // A visit link alone gives only the date part, with its leading space; no name is
                // taken from the visit's patient.
                Assert.Equal(" Date of service 03-07-2024", AttachmentPrintParameters.Create(NewAttachment(oc, both, rel => rel.VisitUid = NewVisit(oc, rick, ServiceDate)), null, "Dr")["Header"]);
            }
        }

        [Fact]
        public void BuildsTheParametersOfADocumentWithoutAttachmentFromThePatientAndVisitDate()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("print", true))
            {
                Patient jane = NewPatient(oc, "Jane", "Doe");

                // Without an attachment the header puts "vd" before the date instead of "Date of
                // service". No PatientUid key is added even with a patient.
                Assert.Equal(new[] { "PrintedBy=Dr. Ann Lee", "Header=Doe, Jane vd 03-07-2024" },
                    Pairs(AttachmentPrintParameters.CreateWithoutAttachment(jane, "Dr. Ann Lee", (NeoDate)ServiceDate)));
                // A null patient and NeoDate.Null give an empty header.
                Assert.Equal(new[] { "PrintedBy=Dr. Ann Lee", "Header=" }, Pairs(AttachmentPrintParameters.CreateWithoutAttachment(null, "Dr. Ann Lee", NeoDate.Null)));
            }
        }
    }

    /// <summary>The attachment type normalizer (AttachmentTypeNormalizer), on attachments made through the code.</summary>
    public class AttachmentTypeNormalizerTests
    {
        private readonly CompositionRoot root = TestRoot.Create();

        [Fact]
        public void NormalizesAnAttachmentsTypeFromItsCdaSectionContentTypeOrExtension()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("types", true))
            {
                Attachment cda = new AttachmentFactory(oc).CreateObject();
                cda.CDASectionUid = Guid.NewGuid();
                cda.AttachmentContentType = "pdf";
                Attachment photo = new AttachmentFactory(oc).CreateObject();
                photo.AttachmentContentType = "JPEG";
                photo.FileExtension = ".png";
                Attachment scan = new AttachmentFactory(oc).CreateObject();
                scan.FileExtension = ".TIFF";
                Attachment unknown = new AttachmentFactory(oc).CreateObject();
                unknown.FileExtension = ".Xyz";
                Attachment none = new AttachmentFactory(oc).CreateObject();

                // The CDA section yields ccd over the pdf content type, and content type JPEG
                // yields jpg over the .png extension. .TIFF yields tif, and an unknown extension
                // comes back as given, with its dot and case. An attachment with no type and no
                // extension gives an empty string.
                Assert.Equal(new[] { "ccd", "jpg", "tif", ".Xyz", "" }, new[] { cda, photo, scan, unknown, none }.Select(AttachmentTypeNormalizer.GetAttachmentType));
            }
        }

        [Fact]
        public void TellsWordRtfAndImageFilesByTheirExtensionInAnyCase()
        {
            // Extension checks ignore case, and rtf is not a doc type. A name without extension
            // gives an empty type.
            Assert.True(AttachmentTypeNormalizer.IsDocTypeAttachment("letter.DOCX"));
            Assert.True(AttachmentTypeNormalizer.IsDocTypeAttachment("letter.doc"));
            Assert.False(AttachmentTypeNormalizer.IsDocTypeAttachment("letter.rtf"));
            Assert.True(AttachmentTypeNormalizer.IsRtfTypeAttachment("note.Rtf"));
            Assert.True(AttachmentTypeNormalizer.IsImageTypeAttachment("scan.jpeg"));
            Assert.False(AttachmentTypeNormalizer.IsImageTypeAttachment("scan.pdf"));
            Assert.Equal("html", AttachmentTypeNormalizer.GetAttachmentTypeFromFileExtension("page.HTM"));
            Assert.Equal("", AttachmentTypeNormalizer.GetAttachmentTypeFromFileExtension("README"));
        }
    }

    /// <summary>
    /// An attachment made ready for output: the disclosure header and footer on an RTF or a PDF, RTF to PDF and a Word
    /// document to PDF, through the services of the program's root, on patients and attachments made through the code.
    /// </summary>
    public class AttachmentOutputTests
    {
        /// <summary>
        /// A one-paragraph RTF whose body text the PDF asserts look for.
        /// </summary>
        private const string Note = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20 Blood pressure 120/80.\par}";
        private static readonly DateTime ServiceDate = new DateTime(2024, 3, 7);

        private readonly CompositionRoot root = TestRoot.Create();

        /// <summary>
        /// What the footer is expected to start with: the current date in the current culture's
        /// short format and the printing name. Four spaces separate it from the page count in the
        /// asserts.
        /// </summary>
        private static string PrintedOn => "Printed on " + DateTime.Now.ToShortDateString() + " by Dr. Ann Lee";

        private FrameworkBO.FormattingTemplates.ITextControl NewControl()
        {
            // The factory's control needs Create before use, and every caller disposes it.
            FrameworkBO.FormattingTemplates.ITextControl control = root.GetInstance<ITextControlFactory>().Create();
            control.Create();
            return control;
        }

        private string PdfText(byte[] pdf)
        {
            // Checks that the first four bytes are the PDF signature, so a non-PDF fails here
            // rather than when the control loads it.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            using (FrameworkBO.FormattingTemplates.ITextControl control = NewControl())
            {
                control.Load(pdf, TXTextControl.BinaryStreamType.AdobePDF);
                return control.Text;
            }
        }

        /// <summary>
        /// Renders plain text to PDF bytes; the tests pass null settings where the document
        /// properties do not matter.
        /// </summary>
        private byte[] Pdf(string text, TXTextControl.SaveSettings settings)
        {
            using (FrameworkBO.FormattingTemplates.ITextControl control = NewControl())
            {
                control.Text = text;
                control.Save(out byte[] pdf, TXTextControl.BinaryStreamType.AdobePDF, settings);
                return pdf;
            }
        }

        /// <summary>The header and footer texts of an RTF document's first section.</summary>
        private string[] HeaderAndFooter(byte[] rtf)
        {
            // Loads the RTF as a string through EncodingUtil and takes the first section. A
            // missing header or footer gives null through the null-conditional.
            using (FrameworkBO.FormattingTemplates.ITextControl control = NewControl())
            {
                control.Load(EncodingUtil.BytesToString(rtf), TXTextControl.StringStreamType.RichTextFormat);
                TXTextControl.Section section = control.Sections.Cast<TXTextControl.Section>().First();
                return new[] { TXTextControl.HeaderFooterType.Header, TXTextControl.HeaderFooterType.Footer }
                    .Select(type => section.HeadersAndFooters.GetItem(type)?.Selection.Text)
                    .ToArray();
            }
        }

        /// <summary>A .docx file whose body has the paragraphs.</summary>
        private static byte[] Docx(params string[] paragraphs)
        {
            // A minimal Word package: content types, the package relationship to
            // word/document.xml, and a body with one run per paragraph. xml:space preserve keeps
            // leading and trailing spaces. Paragraph text is inserted unescaped.
            const string w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing
                // the archive writes the zip's central directory, so ToArray must come after this
                // block.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    Write(archive, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                        + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                        + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                        + "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                    Write(archive, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                        + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                    Write(archive, "word/document.xml", "<w:document xmlns:w=\"" + w + "\"><w:body>"
                        + string.Concat(paragraphs.Select(p => "<w:p><w:r><w:t xml:space=\"preserve\">" + p + "</w:t></w:r></w:p>")) + "</w:body></w:document>");
                }
                return stream.ToArray();
            }
        }

        private static void Write(ZipArchive archive, string name, string xml)
        {
            // UTF-8 without a byte-order mark. Disposing the writer closes the entry stream before
            // the next entry is created, which ZipArchive in Create mode requires.
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(xml);
            }
        }

        private Attachment HeadedAttachment(ObjectContext oc, Patient patient)
        {
            // Header and footer flags and a visit link give MakeReady everything for a full
            // header.
            Attachment attachment = AttachmentPrintParametersTests.NewAttachment(oc, PrintingOptions.HEADER | PrintingOptions.FOOTER,
                rel => rel.VisitUid = AttachmentPrintParametersTests.NewVisit(oc, patient, ServiceDate));
            // Any non-empty template uid will do. With Guid.Empty, MakeReady returns the bytes
            // unchanged, as LeavesAnAttachmentWithoutFormattingTemplateAsItIs shows.
            attachment.FormattingTemplateUid = Guid.NewGuid();
            oc.SaveChanges();
            return attachment;
        }

        [Fact]
        public void MakesAnRtfAttachmentReadyAsAPdfWithTheDisclosureHeaderAndFooter()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("output", true))
            {
                Patient jane = AttachmentPrintParametersTests.NewPatient(oc, "Jane", "Doe");
                Attachment attachment = HeadedAttachment(oc, jane);

                // An RTF comes back as a PDF with its extension replaced.
                IDisclosableAttachmentOutput output = root.GetInstance<IAttachmentOutputMakeReadyService>()
                    .MakeReady(oc, jane.PersonUid, "Visit note.rtf", EncodingUtil.StringToBytes(Note), "Dr. Ann Lee", attachment);

                Assert.Equal("Visit note.pdf", output.FileNameWithExtension);
                Assert.Equal(".pdf", output.FileExtension);
                string text = PdfText(output.AttachmentBytes);
                // The header is the attachment form with "Date of service", and the footer ends
                // with a count of one page.
                Assert.Contains("Doe, Jane Date of service 03-07-2024", text);
                Assert.Contains("Blood pressure 120/80.", text);
                Assert.Contains(PrintedOn + "    Page 1 of 1", text);
            }
        }

        [Fact]
        public void AddsTheDisclosureHeaderAndFooterToAnRtfOnce()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("output", true))
            {
                Patient jane = AttachmentPrintParametersTests.NewPatient(oc, "Jane", "Doe");
                NameValueCollection parameters = AttachmentPrintParameters.CreateWithoutAttachment(jane, "Dr. Ann Lee", (NeoDate)ServiceDate);
                var service = root.GetInstance<IAttachmentOutputHeadersAndFootersService>();

                // The second call gets the output of the first and must not add the header and
                // footer again.
                byte[] once = service.AddHeadersAndFootersIfMissing(parameters, EncodingUtil.StringToBytes(Note), "note.rtf");
                byte[] twice = service.AddHeadersAndFootersIfMissing(parameters, once, "note.rtf");

                foreach (byte[] rtf in new[] { once, twice })
                {
                    string[] headerAndFooter = HeaderAndFooter(rtf);
                    // Both runs carry the vd header of CreateWithoutAttachment, compared trimmed.
                    Assert.Equal("Doe, Jane vd 03-07-2024", headerAndFooter[0].Trim());
                    // Only the text before the page number and the count after it are checked.
                    Assert.StartsWith(PrintedOn + "    Page ", headerAndFooter[1]);
                    Assert.EndsWith(" of 1", headerAndFooter[1].TrimEnd());
                }
                // In the raw RTF of the second run the footer text occurs exactly once.
                Assert.Equal(1, Occurrences(EncodingUtil.BytesToString(twice), "Printed on"));
            }
        }

        /// <summary>
        /// Counts non-overlapping occurrences as parts minus one. For example "a Printed on b
        /// Printed on" splits into three parts, giving 2.
        /// </summary>
        private static int Occurrences(string text, string value)
        {
            return text.Split(new[] { value }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void AddsTheDisclosureHeaderAndFooterToAPdfKeepingItsProperties()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("output", true))
            {
                Patient jane = AttachmentPrintParametersTests.NewPatient(oc, "Jane", "Doe");
                // A PDF with title, subject, author and creation time, so the test can check that
                // they survive the added header.
                byte[] pdf = Pdf("Lab results: normal", new TXTextControl.SaveSettings
                {
                    DocumentTitle = "Lab report", DocumentSubject = "CBC", Author = "City Lab", CreationDate = new DateTime(2024, 3, 7, 12, 0, 0)
                });

                // The upper-case extension still takes the PDF path.
                byte[] headed = root.GetInstance<IAttachmentOutputHeadersAndFootersService>()
                    .AddHeadersAndFootersIfMissing(AttachmentPrintParameters.CreateWithoutAttachment(jane, "Dr. Ann Lee", (NeoDate)ServiceDate), pdf, "labs.PDF");

                string text = PdfText(headed);
                Assert.Contains("Doe, Jane vd 03-07-2024", text);
                Assert.Contains("Lab results: normal", text);
                Assert.Contains(PrintedOn + "    Page 1 of 1", text);
                PdfReaderUtil.DocumentProperties properties = PdfReaderUtil.GetDocumentPropertiesFromPdf(headed);
                // Title, subject and author are kept; of the creation time only the day is
                // compared.
                Assert.Equal(new[] { "Lab report", "CBC", "City Lab" }, new[] { properties.Title, properties.Subject, properties.Author });
                Assert.Equal(new DateTime(2024, 3, 7), properties.CreationDate.Date);
            }
        }

        [Fact]
        public void AddsTheDisclosureHeaderAndFooterToAPdfWhoseTextIsInATwoByteFont()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("output", true))
            {
                Patient jane = AttachmentPrintParametersTests.NewPatient(oc, "Jane", "Doe");
                // Text beyond WinAnsi is drawn by PDFsharp with PdfFontEncoding.Unicode: a Type0 font, Identity-H.
                byte[] pdf = Pdf("HbA1c \u2264 6.5 %", null);
                // Confirms that the fixture really uses the two-byte font before testing it.
                Assert.Contains("/Identity-H", Encoding.ASCII.GetString(pdf));

                byte[] headed = root.GetInstance<IAttachmentOutputHeadersAndFootersService>()
                    .AddHeadersAndFootersIfMissing(AttachmentPrintParameters.CreateWithoutAttachment(jane, "Dr. Ann Lee", (NeoDate)ServiceDate), pdf, "labs.pdf");

                string text = PdfText(headed);
                Assert.Contains("Doe, Jane vd 03-07-2024", text);
                // The original text beyond WinAnsi survives the added header.
                Assert.Contains("HbA1c \u2264 6.5 %", text);
            }
        }

        [Fact]
        public void ConvertsAnRtfToPdf()
        {
            // A mixed-case extension is still treated as RTF, and the name gets .pdf.
            IConvertedAttachment converted = root.GetInstance<IAttachmentConverterService>().ConvertRtfToPdf(EncodingUtil.StringToBytes(Note), "note.Rtf");

            Assert.Equal("note.pdf", converted.FileNameWithExtension);
            Assert.Contains("Blood pressure 120/80.", PdfText(converted.AttachmentBytes));
        }

        [Fact]
        public void ConvertsAWordDocumentToPdfReadingItByItsContent()
        {
            var converter = root.GetInstance<IAttachmentConverterService>();

            // summary.DOC holds .docx bytes and is converted anyway, so the format is read from
            // the content rather than the extension.
            IConvertedAttachment letter = converter.ConvertDocToPdf(Docx("Dear Dr. Lee,", "Thank you for the referral."), "referral letter.docx");
            IConvertedAttachment named = converter.ConvertDocToPdf(Docx("Discharge summary"), "summary.DOC");

            Assert.Equal("referral letter.pdf", letter.FileNameWithExtension);
            string text = PdfText(letter.AttachmentBytes);
            Assert.Contains("Dear Dr. Lee,", text);
            Assert.Contains("Thank you for the referral.", text);
            Assert.Equal("summary.pdf", named.FileNameWithExtension);
            Assert.Contains("Discharge summary", PdfText(named.AttachmentBytes));
        }

        [Fact]
        public void LeavesFilesOfOtherTypesAsTheyAre()
        {
            byte[] png = { 0x89, 0x50, 0x4E, 0x47 };
            var converter = root.GetInstance<IAttachmentConverterService>();

            // Bytes named as an image pass the RTF converter as the same array, under the same
            // name.
            IConvertedAttachment notRtf = converter.ConvertRtfToPdf(png, "scan.png");
            // An RTF passes the Word converter with its name unchanged.
            IConvertedAttachment notWord = converter.ConvertDocToPdf(EncodingUtil.StringToBytes(Note), "note.rtf");
            // Even with empty parameters, the header service returns the image bytes as the same
            // array.
            byte[] notHeaded = root.GetInstance<IAttachmentOutputHeadersAndFootersService>().AddHeadersAndFootersIfMissing(new NameValueCollection(), png, "scan.png");

            Assert.Same(png, notRtf.AttachmentBytes);
            Assert.Equal("scan.png", notRtf.FileNameWithExtension);
            Assert.Equal("note.rtf", notWord.FileNameWithExtension);
            Assert.Same(png, notHeaded);
            // Null bytes under an RTF name throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => converter.ConvertRtfToPdf(null, "note.rtf"));
        }

        [Fact]
        public void LeavesAnAttachmentWithoutFormattingTemplateAsItIs()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("output", true))
            {
                Patient jane = AttachmentPrintParametersTests.NewPatient(oc, "Jane", "Doe");
                Attachment attachment = HeadedAttachment(oc, jane);
                // Set after HeadedAttachment saved the attachment and not saved again; MakeReady
                // gets the attachment object with this value.
                attachment.FormattingTemplateUid = Guid.Empty;
                byte[] rtf = EncodingUtil.StringToBytes(Note);

                IDisclosableAttachmentOutput output = root.GetInstance<IAttachmentOutputMakeReadyService>()
                    .MakeReady(oc, jane.PersonUid, "Visit note.rtf", rtf, "Dr. Ann Lee", attachment);

                // The same array instance, with unchanged name and extension.
                Assert.Same(rtf, output.AttachmentBytes);
                Assert.Equal("Visit note.rtf", output.FileNameWithExtension);
                Assert.Equal(".rtf", output.FileExtension);
            }
        }

        [Fact]
        public void MakesAVisitsPdfReadyWithItsHeaderAndKeepsItAPdf()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("output", true))
            {
                Patient jane = AttachmentPrintParametersTests.NewPatient(oc, "Jane", "Doe", "123");
                // The patient is saved before MakeReady, which receives only the patient's uid.
                oc.SaveChanges();

                // This overload takes a date instead of an attachment. It gives the vd header with
                // the MRN, and the PDF stays a PDF under its own name.
                IDisclosableAttachmentOutput output = root.GetInstance<IAttachmentOutputMakeReadyService>()
                    .MakeReady(oc, jane.PersonUid, "labs.pdf", Pdf("Lab results: normal", null), "Dr. Ann Lee", (NeoDate)ServiceDate);

                Assert.Equal("labs.pdf", output.FileNameWithExtension);
                Assert.Equal(".pdf", output.FileExtension);
                Assert.Contains("Doe, Jane (MRN 123) vd 03-07-2024", PdfText(output.AttachmentBytes));
            }
        }
    }
}
