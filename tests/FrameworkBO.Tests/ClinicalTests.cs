/*
 * Exercises the clinical services end to end: each test builds its own composition root, seeds
 * rows through entity factories in a named object context, saves them, then asks the root for one
 * service and checks what it returns or persists. Each region pairs a small holder class (root,
 * seeded ids, context and service accessors) with a seeding method and a set of facts. The helpers
 * at the top create the patient, visits, diagnoses and history medications that every region
 * builds on. Dates are offsets from today, so the data keeps the same age on any run date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.Common;
using AppService.Core.Models.FNC.Rx;
using AppService.Core.Models.FND.History;
using AppService.Core.Models.FND.VisitComment;
using AppService.Core.Models.HCCDisease;
using AppService.Core.Models.Medication;
using AppService.Frameworks.Validation;
using ApplicationServer;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Interfaces.FND;
using cyviRix.FrameworkBO.Interfaces.FND.History;
using cyviRix.FrameworkBO.Util.RxFDB;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// Drug screening, HCC risk scores, FND visit comments, immunization history and Rx discontinue/cancel, from the
    /// program's root on data made through the code. The rules and error paths are in ClinicalRuleTests.cs.
    /// </summary>
    public partial class ClinicalTests
    {
        /// <summary>
        /// One shared user for every test in the class. Its UserUid is random per run, so no
        /// assertion depends on its value, only on a user being passed.
        /// </summary>
        private static readonly CurrentUserDto User = new CurrentUserDto { UserUid = Guid.NewGuid(), Login = "doctor" };

        /// <summary>
        /// Read anew on each access. Seed offsets such as Today.AddDays(-10) therefore describe the
        /// same relative timeline whatever day the suite runs.
        /// </summary>
        private static DateTime Today => DateTime.Today;

        #region Seeding

        /// <summary>
        /// The Patient row is created from the Person's uid, and that PersonUid is returned as the
        /// patient id. The same Guid therefore identifies both the person and the patient.
        /// </summary>
        private static Guid NewPatient(ObjectContext oc, DateTime? birthdate = null)
        {
            Person person = new PersonFactory(oc).CreateObject();
            person.FirstName = "Jane";
            person.LastName = "Doe";
            // Birthdate is written only when a date is supplied. The immunization seed passes one
            // six years back so the vaccine card counts as pediatric; other seeds leave the
            // factory default.
            if (birthdate.HasValue)
            {
                person.Birthdate = (NeoDate)birthdate.Value;
            }
            new PatientFactory(oc).CreateObject(person.PersonUid);
            return person.PersonUid;
        }

        /// <summary>
        /// The visit is only created in the context; the caller's SaveChanges commits it.
        /// renderingProvider defaults to Guid.Empty, and only the FND seed passes real providers,
        /// to distinguish the current user's earlier visit from another provider's.
        /// </summary>
        private static Visit NewVisit(ObjectContext oc, Guid patientUid, DateTime date, Guid noteType, Guid renderingProvider = default(Guid))
        {
            Visit visit = new VisitFactory(oc).CreateObject();
            visit.PatientUid = patientUid;
            visit.VisitDate = (NeoDate)date;
            visit.ClinicalNoteTypeUid = noteType;
            visit.RenderingProviderUid = renderingProvider;
            return visit;
        }

        /// <summary>
        /// The diagnosis is tied to the visit by VisitUid. Its Code10 is what screening, Dx tile
        /// ranges and plan merging match on.
        /// </summary>
        private static VisitDiagnosis NewDiagnosis(ObjectContext oc, Visit visit, string code10, string name, string plan = null)
        {
            VisitDiagnosis dx = new VisitDiagnosisFactory(oc).CreateObject();
            dx.VisitUid = visit.VisitUid;
            dx.Code10 = code10;
            dx.Name = name;
            // A null plan leaves DxPlanHTML at its factory default. The FND seed sets plans
            // because the plan tile merges this HTML under tile headings.
            if (plan != null)
            {
                dx.DxPlanHTML = plan;
            }
            return dx;
        }

        /// <summary>A medication of the patient's list entered in the history (no visit prescription), started 10 days ago.</summary>
        private static RelPatientMedication NewHistoryMedication(ObjectContext oc, Guid patientUid, string drugName, int medId, int mnId = 0)
        {
            // The start date is written twice: as a DateTime on the SIG and as a NeoDate on the
            // patient relation. mnId defaults to 0; the Rx seed passes 777, which later reappears
            // as the allergy question's FDB_HIC_SEQN after a reaction discontinue.
            MedicationSIG sig = new MedicationSIGFactory(oc).CreateObject();
            sig.DrugName = drugName;
            sig.FDB_MEDID = medId;
            sig.FDB_MNID = mnId;
            sig.OverallStartDate = Today.AddDays(-10);
            // The relation points at the SIG only by uid. The seeds then read
            // medication.MedicationSIG before SaveChanges, so they rely on that link resolving
            // within the same context.
            RelPatientMedication medication = new RelPatientMedicationFactory(oc).CreateObject();
            medication.PatientUid = patientUid;
            medication.MedicationSIGUid = sig.MedicationSIGUid;
            medication.OverallStartDate = (NeoDate)Today.AddDays(-10);
            return medication;
        }

        #endregion

        #region Drug screening

        /// <summary>
        /// Holds one screening scenario: its root and the ids the facts load or pass. Context()
        /// asks the root's DB context for the context named "screening" on every call.
        /// </summary>
        private sealed class Screening
        {
            public CompositionRoot Root;
            /// <summary>
            /// Patient, visit, CKD diagnosis and penicillin allergy detail ids, filled by
            /// SeedScreening.
            /// </summary>
            public Guid Patient, Visit, Diagnosis, AllergyDetail;
            public ObjectContext Context() => Root.DBContext.GetObjectContext("screening");
        }

        /// <summary>
        /// A patient with CKD stage 5 diagnosed today, metformin (contraindicated in it), lisinopril, amoxicillin
        /// (a penicillin), a discontinued NSAID, and a recorded allergy to penicillins.
        /// </summary>
        private static Screening SeedScreening()
        {
            // A new root per seed keeps each test's rows apart from the other tests'. The seeding
            // context is disposed at the end of the using block once its rows are saved.
            var s = new Screening { Root = TestRoot.Create() };
            using (ObjectContext oc = s.Context())
            {
                s.Patient = NewPatient(oc);
                Visit visit = NewVisit(oc, s.Patient, Today, Guid.NewGuid());
                s.Visit = visit.VisitUid;
                // N18.5 is the exact ICD-10 code that metformin's contraindication row carries.
                // That exact match is where the single expected alert comes from.
                s.Diagnosis = NewDiagnosis(oc, visit, "N18.5", "Chronic kidney disease, stage 5").VisitDiagnosisUid;

                NewHistoryMedication(oc, s.Patient, "Metformin 500 mg tablet", 1001);
                NewHistoryMedication(oc, s.Patient, "Lisinopril 10 mg tablet", 1002);
                NewHistoryMedication(oc, s.Patient, "Amoxicillin 500 mg capsule", 2001);
                // Ibuprofen is marked discontinued for a reaction and has an N18 contraindication.
                // The screening facts still expect only metformin, so this row must produce no
                // alert.
                RelPatientMedication nsaid = NewHistoryMedication(oc, s.Patient, "Ibuprofen 800 mg tablet", 1003);
                nsaid.MedicationSIG.DiscontinueReasonUid = SystemGuid.DiscontinueReason_Reaction;

                // Medication 1001 with code N18.5 and severity 1. Both values reappear unchanged
                // in the expected alert's Severity and Description.
                Contraindication(oc, 1001, "N18.5", 1, "Metformin is contraindicated in severe renal impairment.");
                Contraindication(oc, 1003, "N18", 2, "NSAIDs may worsen renal function.");
                // Maps medication 2001 (amoxicillin) to ingredient 5001, the same number the
                // allergy question carries. That shared 5001 links the capsule to the penicillin
                // allergy. Lisinopril (1002) has neither a contraindication nor an ingredient row,
                // so it never alerts.
                FDB_DrugIngredient amoxicillin = new FDB_DrugIngredientFactory(oc).CreateObject();
                amoxicillin.MEDID = 2001;
                amoxicillin.HIC_SEQN = 5001;
                amoxicillin.IngredientName = "Amoxicillin";

                s.AllergyDetail = NewAllergy(oc, s.Patient, "Ingredient", 5001, "Penicillins").PatientHistoryDetailUid;
                // One SaveChanges commits the patient, visit, diagnosis, medications, FDB rows and
                // allergy together.
                oc.SaveChanges();
            }
            return s;
        }

        /// <summary>
        /// Adds one drug/disease row keyed by MEDID and ICD10; the caller saves it. Severity and
        /// Description are copied straight into any alert it raises.
        /// </summary>
        private static void Contraindication(ObjectContext oc, int medId, string icd10, int severity, string description)
        {
            FDB_DrugDiseaseContraindication row = new FDB_DrugDiseaseContraindicationFactory(oc).CreateObject();
            row.MEDID = medId;
            row.ICD10 = icd10;
            row.Severity = severity;
            row.Description = description;
        }

        /// <summary>A drug allergy history entry whose question names the allergen.</summary>
        private static PatientHistoryDetail NewAllergy(ObjectContext oc, Guid patientUid, string fdbIdType, int fdbId, string allergen)
        {
            // The allergen lives on the question, which carries the FDB id type and id screening
            // compares against. Both question and history sit in the drug allergy group.
            ListQuestion question = new ListQuestionFactory(oc).CreateObject();
            question.Name = allergen;
            question.FDBIDType = fdbIdType;
            question.FDB_HIC_SEQN = fdbId;
            question.HistoryGroupUid = SystemGuid.HistoryGroupDrugAllergy;
            PatientHistory history = new PatientHistoryFactory(oc).CreateObject();
            history.PatientUid = patientUid;
            history.HistoryGroupUid = SystemGuid.HistoryGroupDrugAllergy;
            // The history is dated a year back, so it is already active on today's visit.
            history.ActiveDate = (NeoDate)Today.AddYears(-1);
            // The detail joins the history to the question. It is returned so the seed can keep
            // its PatientHistoryDetailUid for the allergy screening fact.
            PatientHistoryDetail detail = new PatientHistoryDetailFactory(oc).CreateObject();
            detail.PatientHistoryUid = history.PatientHistoryUid;
            detail.QuestionUid = question.QuestionUid;
            detail.QuestionName = allergen;
            detail.AnswerName = "Hives";
            return detail;
        }

        /// <summary>
        /// Screens by ids alone: patient, visit and diagnosis uids. Exactly one alert is expected,
        /// for metformin. Its Reason is the diagnosis code and its Description is the
        /// contraindication row's text.
        /// </summary>
        [Fact]
        public void ScreensTheMedicationsAgainstAVisitDiagnosisByIds()
        {
            Screening s = SeedScreening();
            IDrugScreeningAdditionalService service = s.Root.GetInstance<IDrugScreeningAdditionalService>();

            CommandResult<DrugScreeningResultDto> result = service.GetMedicalConditionScreeningResultFromVisitDiagnosis(
                s.Context(), User, s.Patient, s.Visit, s.Diagnosis);

            Assert.True(result.IsSuccess);
            DrugScreeningAlertDto alert = Assert.Single(result.Value.Alerts);
            Assert.Equal("Metformin 500 mg tablet", alert.DrugName);
            Assert.Equal(DrugScreeningResults.MedicalConditionScreening, alert.ScreeningType);
            Assert.Equal("N18.5", alert.Reason);
            Assert.Equal(1, alert.Severity);
            Assert.Equal("Metformin is contraindicated in severe renal impairment.", alert.Description);
        }

        /// <summary>
        /// This overload takes the loaded Visit and VisitDiagnosis and no patient id. It must give
        /// the same single metformin alert as the id-based overload.
        /// </summary>
        [Fact]
        public void ScreensTheMedicationsAgainstALoadedVisitDiagnosis()
        {
            Screening s = SeedScreening();
            IDrugScreeningAdditionalService service = s.Root.GetInstance<IDrugScreeningAdditionalService>();
            ObjectContext oc = s.Context();
            Visit visit = oc.GetObject<Visit>(s.Visit);

            CommandResult<DrugScreeningResultDto> result = service.GetMedicalConditionScreeningResultFromVisitDiagnosis(
                oc, User, visit, oc.GetObject<VisitDiagnosis>(s.Diagnosis));

            Assert.True(result.IsSuccess);
            Assert.Equal(new[] { "Metformin 500 mg tablet" }, result.Value.Alerts.Select(a => a.DrugName));
        }

        /// <summary>
        /// Screens the medication list against one allergy history detail. Only amoxicillin, linked
        /// through ingredient 5001, is flagged, and Reason is the question name "Penicillins".
        /// </summary>
        [Fact]
        public void ScreensTheMedicationsAgainstAnAllergyHistoryItem()
        {
            Screening s = SeedScreening();
            IDrugScreeningAdditionalService service = s.Root.GetInstance<IDrugScreeningAdditionalService>();
            ObjectContext oc = s.Context();

            CommandResult<DrugScreeningResultDto> result = service.GetAllergyDrugScreeningResults(
                oc, User, oc.GetObject<Visit>(s.Visit), oc.GetObject<PatientHistoryDetail>(s.AllergyDetail));

            Assert.True(result.IsSuccess);
            DrugScreeningAlertDto alert = Assert.Single(result.Value.Alerts);
            Assert.Equal("Amoxicillin 500 mg capsule", alert.DrugName);
            Assert.Equal(DrugScreeningResults.AllergyScreening, alert.ScreeningType);
            Assert.Equal("Penicillins", alert.Reason);
        }

        #endregion

        #region HCC

        /// <summary>
        /// Holds one HCC scenario. Restricted is the visit id the facts pass in the
        /// restricted-visit list, so rows tied to it must drop out.
        /// </summary>
        private sealed class Hcc
        {
            public CompositionRoot Root;
            public Guid Patient, Visit, Restricted;
            public ObjectContext Context() => Root.DBContext.GetObjectContext("hcc");
            public IHCCDiseaseService Service() => Root.GetInstance<IHCCDiseaseService>();
        }

        /// <summary>
        /// Today's visit diagnoses E11.9 (HCC19) and E11.22 (HCC18); heart failure (HCC85) in the history two years
        /// ago; COPD (HCC111) in a restricted visit; CKD 3 (HCC138) entered by the patient; atrial fibrillation
        /// (HCC96) that starts next year.
        /// </summary>
        private static Hcc SeedHcc()
        {
            var h = new Hcc { Root = TestRoot.Create() };
            using (ObjectContext oc = h.Context())
            {
                h.Patient = NewPatient(oc);
                // Both visits share one note type and today's date, so only the restricted list
                // separates them.
                Guid noteType = Guid.NewGuid();
                h.Visit = NewVisit(oc, h.Patient, Today, noteType).VisitUid;
                h.Restricted = NewVisit(oc, h.Patient, Today, noteType).VisitUid;
                // Factor 0.105 for HCC19; the E11.22 row below carries HCC18 at 0.302. The report
                // facts show only 0.302 counted for diabetes.
                History(oc, h.Patient, h.Visit, "E11.9", "Type 2 diabetes mellitus without complications", 19, 0.105m, Today);
                History(oc, h.Patient, h.Visit, "E11.22", "Type 2 diabetes mellitus with diabetic CKD", 18, 0.302m, Today);
                // Heart failure is tied to no visit (Guid.Empty) and is two years old. It counts
                // in active history but not in the current year.
                History(oc, h.Patient, Guid.Empty, "I50.9", "Heart failure, unspecified", 85, 0.331m, Today.AddYears(-2));
                History(oc, h.Patient, h.Restricted, "J44.9", "Chronic obstructive pulmonary disease", 111, 0.335m, Today);
                // Flagged as patient input. The report and the current-year total include no
                // kidney category for it.
                History(oc, h.Patient, h.Visit, "N18.30", "Chronic kidney disease, stage 3", 138, 0.069m, Today).IsPatientInput = true;
                // Active a year from now, so an as-of-today load leaves it out.
                History(oc, h.Patient, h.Visit, "I48.91", "Atrial fibrillation", 96, 0.268m, Today.AddYears(1));
                oc.SaveChanges();
            }
            return h;
        }

        /// <summary>
        /// Each row gets its own GroupingUid and a LastDiagnosisDate equal to its ActiveDate.
        /// Category and community factor are the values the HCC service reads to build its report.
        /// </summary>
        private static PatientProblemDiagnosisHistory History(ObjectContext oc, Guid patientUid, Guid visitUid, string code10, string name,
            int category, decimal factor, DateTime activeDate)
        {
            PatientProblemDiagnosisHistory row = new PatientProblemDiagnosisHistoryFactory(oc).CreateObject();
            row.PatientUid = patientUid;
            row.VisitUid = visitUid;
            row.GroupingUid = Guid.NewGuid();
            row.Code10 = code10;
            row.Name = name;
            row.HccModelCat = category;
            row.HccCommunityFactors = factor;
            row.ActiveDate = (NeoDate)activeDate;
            row.LastDiagnosisDate = activeDate;
            return row;
        }

        [Fact]
        public void LoadsThePatientsDiagnosisHistoryAsOfADateWithoutRestrictedVisits()
        {
            Hcc h = SeedHcc();

            // Loads as of today with the restricted visit excluded. J44.9 (restricted visit) and
            // I48.91 (active next year) drop out, leaving E11.22, E11.9, I50.9 and the
            // patient-entered N18.30.
            IEntityObjectList<PatientProblemDiagnosisHistory> history = h.Service().LoadPatientProblemDiagnosisHistoryForHCC(
                h.Context(), new List<Guid> { h.Restricted }, h.Patient, Today);

            // Codes are sorted before comparing, so the service's own row order does not matter.
            Assert.Equal(new[] { "E11.22", "E11.9", "I50.9", "N18.30" }, history.Select(r => r.Code10).OrderBy(c => c));
        }

        [Fact]
        public void ReportsTheCurrentYearAndTheActiveHistoryByCategory()
        {
            Hcc h = SeedHcc();

            // DateTime.Now is passed, so ReportYear follows the run year. Year 2024 and version
            // "V24" stay fixed whatever day the suite runs.
            HCCDiseaseReportDto report = h.Service().HCCResultReport(h.Context(), new List<Guid> { h.Restricted }, h.Patient, h.Visit, DateTime.Now);

            Assert.Equal(Today.Year.ToString(), report.ReportYear);
            Assert.Equal(2024, report.Year);
            Assert.Equal("V24", report.Version);
            // Only two categories appear, in this order. HCC19 (E11.9) does not get its own line
            // next to HCC18, and no line appears for the patient-entered CKD, restricted COPD or
            // future atrial fibrillation rows.
            Assert.Equal(new[] { "Diabetes with Chronic Complications", "Congestive Heart Failure" }, report.DiseaseResultItem.Select(i => i.CategoryName));
            HCCResultItemDto diabetes = report.DiseaseResultItem[0];
            // Diabetes is worth 0.302, HCC18's factor alone rather than 0.302 + 0.105. Its detail
            // text joins the code and name of the E11.22 row.
            Assert.Equal(0.302, diabetes.CurrentYear.Value, 3);
            Assert.Equal(0.302, diabetes.ActiveHistory.Value, 3);
            Assert.Equal("E11.22 Type 2 diabetes mellitus with diabetic CKD", diabetes.CurrentYear.DxDetail);
            HCCResultItemDto heart = report.DiseaseResultItem[1];
            // Heart failure is two years old: 0 for the current year, 0.331 in active history.
            Assert.Equal(0.0, heart.CurrentYear.Value, 3);
            Assert.Equal(0.331, heart.ActiveHistory.Value, 3);
            // Totals worked out: current year 0.302 + 0 = 0.302; active history 0.302 + 0.331 =
            // 0.633.
            Assert.Equal(0.302, report.HCCDiseaseTotal.CurrentYear.Value, 3);
            Assert.Equal(0.633, report.HCCDiseaseTotal.ActiveHistory.Value, 3);
        }

        [Fact]
        public void TotalsTheCurrentYear()
        {
            Hcc h = SeedHcc();

            // Same restricted exclusion as the report. The total equals the diabetes line alone,
            // 0.302.
            double total = h.Service().CurrentYearHCCDiseaseTotal(h.Context(), new List<Guid> { h.Restricted }, h.Patient);

            Assert.Equal(0.302, total, 3);
        }

        [Fact]
        public void ValuesOneCodeByItsHierarchy()
        {
            Hcc h = SeedHcc();
            using (ObjectContext oc = h.Context())
            {
                // Adds a non-patient-entered CKD 3 row (HCC138, 0.069) and a patient-entered CKD 5
                // row (HCC136, 0.289) on top of the seed.
                History(oc, h.Patient, h.Visit, "N18.30", "Chronic kidney disease, stage 3", 138, 0.069m, Today);
                History(oc, h.Patient, h.Visit, "N18.5", "Chronic kidney disease, stage 5", 136, 0.289m, Today).IsPatientInput = true;
                oc.SaveChanges();
            }

            // E11.9 on its own would be 0.105 (HCC19). The expected 0.302 is HCC18's factor, the
            // other diabetes category this patient has.
            double value = h.Service().HCCDiseaseValueForDisease(h.Context(), h.Patient, "E11.9");

            Assert.Equal(0.302, value, 3);
            // N18.30 is worth 0.069. The patient-entered N18.5 row at 0.289 does not replace it.
            Assert.Equal(0.069, h.Service().HCCDiseaseValueForDisease(h.Context(), h.Patient, "N18.30"), 3);
        }

        #endregion

        #region FND visit comments

        /// <summary>
        /// Holds one FND scenario. LatestDate is kept so the fact can compare the previous-comment
        /// date exactly.
        /// </summary>
        private sealed class Note
        {
            public CompositionRoot Root;
            /// <summary>
            /// Current is today's visit. Latest (30 days, another provider) should supply the
            /// previous comment and Own (60 days, same provider) the current user's previous one.
            /// Restricted (5 days) must be skipped, and Diabetes is the Dx tile id.
            /// </summary>
            public Guid Patient, Current, Latest, Own, Restricted, Diabetes;
            public DateTime LatestDate;
            public ObjectContext Context() => Root.DBContext.GetObjectContext("fnd");
            public IFndVisitCommentService Service() => Root.GetInstance<IFndVisitCommentService>();
        }

        /// <summary>
        /// Today's visit by provider A with comments and three planned diagnoses; earlier visits: a restricted one
        /// 5 days ago, provider B's 30 days ago (PE kept as RTF only), provider A's 60 days ago. A Dx tile
        /// "Diabetes" (E08-E13, synced) takes the diabetes codes; the general exam falls to the default tile.
        /// </summary>
        private static Note SeedNote()
        {
            var n = new Note { Root = TestRoot.Create() };
            using (ObjectContext oc = n.Context())
            {
                Guid noteType = Guid.NewGuid();
                // Provider A renders today's visit, the restricted visit and the 60-day visit. The
                // 30-day visit gets a fresh provider id.
                Guid providerA = Guid.NewGuid();
                n.Patient = NewPatient(oc);
                Visit current = NewVisit(oc, n.Patient, Today, noteType, providerA);
                n.Current = current.VisitUid;
                n.Restricted = NewVisit(oc, n.Patient, Today.AddDays(-5), noteType, providerA).VisitUid;
                n.LatestDate = Today.AddDays(-30);
                n.Latest = NewVisit(oc, n.Patient, n.LatestDate, noteType, Guid.NewGuid()).VisitUid;
                n.Own = NewVisit(oc, n.Patient, Today.AddDays(-60), noteType, providerA).VisitUid;

                // Today's comment fills four tiles. ROS is stored as RTF, and the plan tile reads
                // PatientInstructionHTML.
                Comment(oc, n.Current, 0, c =>
                {
                    c.CCCommentHTML = "<p>Current CC</p>";
                    c.RosComment = @"{\rtf1\ansi Denies chest pain.\par}";
                    c.VitalCommentHTML = "<p>BP 120/80</p>";
                    c.PatientInstructionHTML = "<p>Rest</p>";
                });
                // The restricted visit is newer than Latest. The CC fact still expects "Latest
                // CC", which is how it checks that restricted visits are skipped.
                Comment(oc, n.Restricted, 0, c => c.CCCommentHTML = "<p>Restricted CC</p>");
                Comment(oc, n.Latest, 0, c =>
                {
                    c.CCCommentHTML = "<p>Latest CC</p>";
                    // The PE text exists only as RTF on this earlier visit, which drives the
                    // RTF-to-HTML previous-comment fact.
                    c.PEComment = @"{\rtf1\ansi Lungs clear.\par}";
                });
                Comment(oc, n.Own, 0, c => c.CCCommentHTML = "<p>Own CC</p>");

                // Range E08-E13 covers both E11 codes below. The tile is synced and active, so the
                // diabetes diagnoses are grouped under its heading in the plan merge.
                ListDxTileConfiguration diabetes = new ListDxTileConfigurationFactory(oc).CreateObject();
                diabetes.Name = "Diabetes";
                diabetes.Range = "E08-E13";
                diabetes.AutoSyncDxs = true;
                diabetes.Inactive = false;
                n.Diabetes = diabetes.DxTileConfigurationUid;
                // Two diabetes plans ("Check A1c", "Diet") and one general exam plan. The expected
                // merged plan lists "Check A1c" under Diabetes and "Routine labs" under General
                // exam, with "Diet" absent.
                NewDiagnosis(oc, current, "E11.9", "Type 2 diabetes", "<p>Check A1c</p>");
                NewDiagnosis(oc, current, "E11.65", "Type 2 diabetes with hyperglycemia", "<p>Diet</p>");
                NewDiagnosis(oc, current, "Z00.00", "General exam", "<p>Routine labs</p>");
                oc.SaveChanges();
            }
            return n;
        }

        /// <summary>
        /// Every comment gets DisplayOrder 0. The callback sets only the tile fields its visit
        /// needs, leaving the rest at factory defaults.
        /// </summary>
        private static VisitComment Comment(ObjectContext oc, Guid visitUid, int displayOrder, Action<VisitComment> fill)
        {
            VisitComment comment = new VisitCommentFactory(oc).CreateObject();
            comment.VisitUid = visitUid;
            comment.DisplayOrder = displayOrder;
            fill(comment);
            return comment;
        }

        /// <summary>
        /// Reads one tile's content for the current visit, with the restricted visit excluded and
        /// the shared user. Asserting success here lets each fact go straight to the DTO.
        /// </summary>
        private static FndVisitCommentDto Content(Note n, Guid tileId)
        {
            ObjectContext oc = n.Context();
            CommandResult<FndVisitCommentDto> result = n.Service().GetContent(oc, oc.GetObject<Visit>(n.Current), new List<Guid> { n.Restricted }, User, tileId);
            Assert.True(result.IsSuccess);
            return result.Value;
        }

        [Fact]
        public void GivesTheCCTilesCurrentAndPreviousComments()
        {
            Note n = SeedNote();

            // CC tile: current comment from today, previous from the 30-day visit rather than the
            // newer restricted one. The current user's previous comment comes from provider A's
            // 60-day visit.
            FndVisitCommentDto dto = Content(n, SystemGuid.FndCCHPITileUid);

            Assert.Equal(SystemGuid.FndCCHPITileUid, dto.FndTileId);
            Assert.Equal(Today, dto.CurrentVisitDate);
            Assert.Equal("<p>Current CC</p>", dto.CurrentComment);
            Assert.Equal("<p>Latest CC</p>", dto.PreviousComment);
            Assert.Equal(n.LatestDate, dto.PreviousDate);
            Assert.Equal("<p>Own CC</p>", dto.CurrentUserPreviousComment);
            // The CC tile offers exactly one optional macro, "samenote".
            Assert.Equal(new[] { "samenote" }, dto.OptionalMacros);
        }

        [Fact]
        public void GivesThePlanWithTheDiagnosisPlansMerged()
        {
            Note n = SeedNote();

            FndVisitCommentDto dto = Content(n, SystemGuid.FndPlanTileUid);

            Assert.Equal("<p>Rest</p>", dto.CurrentComment);
            // Worked layout: the plan text, then for each tile "<p></p>", an h4 heading and that
            // tile's plan HTML, in the order Diabetes then General exam.
            Assert.Equal("<p>Rest</p><p></p><h4>Diabetes</h4><p>Check A1c</p><p></p><h4>General exam</h4><p>Routine labs</p>", dto.PlanTextPlusDST);
        }

        [Fact]
        public void GivesThePETilesPreviousCommentFromRtfAsHtml()
        {
            Note n = SeedNote();

            FndVisitCommentDto dto = Content(n, SystemGuid.FndPhysicalExamTileUid);

            // Today's comment has no PE text, so CurrentComment stays null while the previous one
            // comes from the 30-day visit.
            Assert.Null(dto.CurrentComment);
            Assert.Contains("Lungs clear.", dto.PreviousComment);
            // Starting with "<" shows the stored RTF came back as HTML.
            Assert.StartsWith("<", dto.PreviousComment);
        }

        [Fact]
        public void GivesTheROSTilesCurrentCommentFromRtfAsHtml()
        {
            Note n = SeedNote();

            FndVisitCommentDto dto = Content(n, SystemGuid.FndROSTileUid);

            Assert.Contains("Denies chest pain.", dto.CurrentComment);
            // The ROS text survives while the RTF header is gone, so today's RTF was converted
            // rather than passed through.
            Assert.DoesNotContain(@"\rtf1", dto.CurrentComment);
        }

        [Fact]
        public void GivesTheVitalsTilesComment()
        {
            Note n = SeedNote();

            // Vitals HTML is returned exactly as stored.
            Assert.Equal("<p>BP 120/80</p>", Content(n, SystemGuid.FndVitalsTileUid).CurrentComment);
        }

        [Fact]
        public void SavesATilesCommentAndTheDiagnosisPlansOfThePlan()
        {
            Note n = SeedNote();

            // The two updates go through separate context calls. The read-back through another
            // context expects both to be persisted.
            CommandResult<FndVisitCommentDto> dx = n.Service().UpdateContent(n.Context(), n.Current, SystemGuid.FndVisitDiagnosisTileUid,
                new FndVisitCommentDto { CurrentComment = "<p>Stable</p>" });
            CommandResult<FndVisitCommentDto> plan = n.Service().UpdateContent(n.Context(), n.Current, SystemGuid.FndPlanTileUid,
                new FndVisitCommentDto { CurrentComment = "<p>Walk daily</p>" });

            Assert.True(dx.IsSuccess);
            Assert.True(plan.IsSuccess);
            // Saving the plan tile rebuilds the merged text from the new plan and the Dx tile
            // plans.
            Assert.StartsWith("<p>Walk daily</p><p></p><h4>Diabetes</h4>", plan.Value.PlanTextPlusDST);
            // Single() requires both updates to have written into the one seeded comment rather
            // than adding rows.
            VisitComment saved = n.Context().GetObject<Visit>(n.Current).VisitCommentVisit.Single();
            Assert.Equal("<p>Stable</p>", saved.DXCommentHTML);
            Assert.Equal("<p>Walk daily</p>", saved.PatientInstructionHTML);
            // DSTCommentHTML holds only the tile blocks, with no leading plan text or separator
            // before the first heading.
            Assert.Equal("<h4>Diabetes</h4><p>Check A1c</p><p></p><h4>General exam</h4><p>Routine labs</p>", saved.DSTCommentHTML);
            Assert.Equal("<p>Stable</p>", Content(n, SystemGuid.FndVisitDiagnosisTileUid).CurrentComment);
        }

        [Fact]
        public void MergesTheDiagnosisPlansIntoThePlanTile()
        {
            Note n = SeedNote();
            ObjectContext oc = n.Context();
            Visit visit = oc.GetObject<Visit>(n.Current);

            // The merge returns true and changes the visit's comment only in this context. This
            // same oc must be saved before the read-back sees the result.
            Assert.True(n.Service().MergeDSTPlansToPlanTile(visit));
            oc.SaveChanges();

            Assert.Equal("<p>Rest</p><p></p><h4>Diabetes</h4><p>Check A1c</p><p></p><h4>General exam</h4><p>Routine labs</p>",
                n.Context().GetObject<Visit>(n.Current).GetLastVisitComment().PatientInstructionHTML);
        }

        #endregion

        #region Immunization history

        /// <summary>
        /// Holds one immunization scenario. The two administration ids are random per holder and
        /// only act as markers for which one the card picks.
        /// </summary>
        private sealed class Immz
        {
            public CompositionRoot Root;
            /// <summary>
            /// Flu and Mmr are vaccine ids, and FluProcedure is kept to check the billed visit
            /// procedure.
            /// </summary>
            public Guid Patient, Visit, Flu, FluProcedure, Mmr, PediatricAdmin = Guid.NewGuid(), AdultAdmin = Guid.NewGuid();
            public ObjectContext Context() => Root.DBContext.GetObjectContext("immz");
            public IFndImmunizationHistoryService Service() => Root.GetInstance<IFndImmunizationHistoryService>();
        }

        /// <summary>
        /// A six-year-old with today's open visit; vaccines Fluzone (influenza, billed as procedure 90686) and M-M-R II
        /// (MMR, billed as 90707 with an FDB drug id).
        /// </summary>
        private static Immz SeedImmz()
        {
            var i = new Immz { Root = TestRoot.Create() };
            using (ObjectContext oc = i.Context())
            {
                // Born six years ago, so with the facts' age limit of 18 the card is pediatric.
                i.Patient = NewPatient(oc, Today.AddYears(-6));
                i.Visit = NewVisit(oc, i.Patient, Today, Guid.NewGuid()).VisitUid;
                // Influenza is billed as 90686 with no FDB id (0). MMR is billed as 90707 with FDB
                // id 1234.
                i.FluProcedure = Procedure(oc, "90686", 0);
                i.Flu = Vaccine(oc, "Fluzone", "Influenza", i.FluProcedure);
                i.Mmr = Vaccine(oc, "M-M-R II", "MMR", Procedure(oc, "90707", 1234));
                oc.SaveChanges();
            }
            return i;
        }

        /// <summary>
        /// Creates a procedure in the context and returns its uid. The description is "Vaccine "
        /// plus the code.
        /// </summary>
        private static Guid Procedure(ObjectContext oc, string code, int medId)
        {
            ListProcedure procedure = new ListProcedureFactory(oc).CreateObject();
            procedure.Code = code;
            procedure.ShortDescription = "Vaccine " + code;
            procedure.FDB_MEDID = medId;
            return procedure.ProcedureUid;
        }

        /// <summary>
        /// Each vaccine gets its own new type id. The card facts group and order by
        /// TypeofVaccineName.
        /// </summary>
        private static Guid Vaccine(ObjectContext oc, string name, string type, Guid procedureUid)
        {
            ListVaccine vaccine = new ListVaccineFactory(oc).CreateObject();
            vaccine.Name = name;
            vaccine.TypeofVaccineUid = Guid.NewGuid();
            vaccine.TypeofVaccineName = type;
            vaccine.ProcedureUid = procedureUid;
            return vaccine.VaccineUid;
        }

        private static List<ImmunizationHistory> HistoriesOf(Immz i)
        {
            // A parameterised filter on the patient. Soft-deleted rows are returned too, which the
            // delete fact relies on.
            return new ImmunizationHistoryFactory(i.Context()).Find("PatientUid = {0}", i.Patient).ToList();
        }

        [Fact]
        public void CreatesABatchOfEntriesAndBillsTheVisitsVaccine()
        {
            Immz i = SeedImmz();
            // One dose given today by vaccine id, and one historical entry known only by name and
            // type, five years back.
            var flu = new ImmunizationHistoryDto { VaccineId = i.Flu, AdministeredDate = Today, VaccineLotNo = "L1" };
            var historical = new ImmunizationHistoryDto { VaccineName = "Varivax", TypeofVaccineName = "Varicella", AdministeredDate = Today.AddYears(-5) };

            CommandResult<UpdateImmunizationHistoryResponseDto> result = i.Service().UpdateImmunizationHistory(
                i.Context(), i.Patient, i.Visit, User, new[] { flu, historical }, null);

            Assert.True(result.IsSuccess);
            Assert.True(result.Value.IsSuccess);
            // Saving a batch that includes a vaccine from the list is expected to ask the caller
            // to run drug screening.
            Assert.True(result.Value.ShouldRunDrugScreening);
            List<ImmunizationHistory> saved = HistoriesOf(i);
            // Name and type are filled from the vaccine list, and the dose is tied to today's
            // visit. It is billed as a visit procedure for 90686.
            ImmunizationHistory given = Assert.Single(saved, h => h.VaccineUid == i.Flu);
            Assert.Equal("Fluzone", given.VaccineName);
            Assert.Equal("Influenza", given.TypeofVaccineName);
            Assert.Equal(i.Visit, given.VisitUid);
            Assert.Equal(i.FluProcedure, given.VisitProcedure.ProcedureUid);
            ImmunizationHistory entered = Assert.Single(saved, h => h.VaccineName == "Varivax");
            // The historical, name-only entry gets no visit procedure (Guid.Empty).
            Assert.Equal(Guid.Empty, entered.VisitProcedureUid);
        }

        [Fact]
        public void GivesTheVaccineCardByTypeOfVaccine()
        {
            Immz i = SeedImmz();
            // Two MMR doses and one flu dose saved together, with a null last argument.
            i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, i.Visit, User, new[]
            {
                new ImmunizationHistoryDto { VaccineId = i.Mmr, AdministeredDate = Today.AddYears(-5) },
                new ImmunizationHistoryDto { VaccineId = i.Flu, AdministeredDate = Today },
                new ImmunizationHistoryDto { VaccineId = i.Mmr, AdministeredDate = Today.AddYears(-2) }
            }, null);

            CommandResult<VaccineCardDto> card = i.Service().GetImmunizationHistory(i.Context(), i.Patient, i.Visit, 18, i.PediatricAdmin, i.AdultAdmin);

            Assert.True(card.IsSuccess);
            // A six-year-old against the age limit of 18 is pediatric, so the pediatric
            // administration id is returned.
            Assert.True(card.Value.IsPediatric);
            Assert.Equal(i.PediatricAdmin, card.Value.VaccineAdministrationId);
            // One group per vaccine type: Influenza first, then MMR. The MMR group holds both
            // doses in date order, five then two years back.
            Assert.Equal(new[] { "Influenza", "MMR" }, card.Value.Vaccines.Select(v => v.TypeofVaccineName));
            Assert.Equal(new DateTime?[] { Today.AddYears(-5), Today.AddYears(-2) }, card.Value.Vaccines[1].Doses.Select(d => d.AdministeredDate));
            Assert.Equal(i.Mmr, card.Value.Vaccines[1].Doses[0].VaccineId);
        }

        [Fact]
        public void GivesTheIncompleteVaccineCard()
        {
            Immz i = SeedImmz();
            i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, i.Visit, User, new[]
            {
                new ImmunizationHistoryDto { VaccineId = i.Mmr, AdministeredDate = Today.AddYears(-5) },
                new ImmunizationHistoryDto { VaccineId = i.Flu, PatientRefused = true, Notes = "Parent declined" }
            }, null);

            // The refused flu dose has no administered date. The MMR group with its given dose is
            // left out, leaving one group holding the single refused dose.
            CommandResult<VaccineCardDto> card = i.Service().GetIncompleteImmunizationHistory(i.Context(), i.Patient, i.Visit, 18, i.PediatricAdmin, i.AdultAdmin);

            ImmunizationHistoryDto refused = Assert.Single(Assert.Single(card.Value.Vaccines).Doses);
            Assert.True(refused.PatientRefused);
            Assert.Equal("Parent declined", refused.Notes);
        }

        [Fact]
        public void UpdatesAnEntry()
        {
            Immz i = SeedImmz();
            i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, i.Visit, User,
                new[] { new ImmunizationHistoryDto { VaccineId = i.Flu, AdministeredDate = Today, VaccineLotNo = "L1" } }, null);
            Guid id = HistoriesOf(i).Single().ImmunizationHistoryUid;

            // Passing the existing ImmunizationHistoryId updates that row. Single() below confirms
            // no second row was added.
            CommandResult<UpdateImmunizationHistoryResponseDto> result = i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, i.Visit, User,
                new[] { new ImmunizationHistoryDto { ImmunizationHistoryId = id, VaccineId = i.Flu, AdministeredDate = Today, VaccineLotNo = "L2", VaccineDose = "0.5" } }, null);

            Assert.True(result.IsSuccess);
            ImmunizationHistory saved = HistoriesOf(i).Single();
            Assert.Equal("L2", saved.VaccineLotNo);
            Assert.Equal("0.5", saved.VaccineDose);
        }

        [Fact]
        public void DeletesAnEntry()
        {
            Immz i = SeedImmz();
            i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, i.Visit, User,
                new[] { new ImmunizationHistoryDto { VaccineId = i.Flu, AdministeredDate = Today } }, null);
            Guid id = HistoriesOf(i).Single().ImmunizationHistoryUid;

            // Deleting records a reason and is expected to succeed for this patient and visit.
            CommandResult<bool> result = i.Service().DeleteImmunizationHistory(i.Context(), i.Patient, i.Visit, User,
                new ImmunizationHistoryDeleteDto { ImmunizationHistoryId = id, Reason = "Entered in error" });

            Assert.True(result.IsSuccess);
            // The row remains, flagged IsDelete with an InactiveDate, so the delete is soft.
            ImmunizationHistory removed = HistoriesOf(i).Single();
            Assert.True(removed.IsDelete);
            Assert.NotNull(removed.InactiveDate);
            // The card leaves deleted doses out, and null administration ids are accepted.
            Assert.Empty(i.Service().GetImmunizationHistory(i.Context(), i.Patient, i.Visit, 18, null, null).Value.Vaccines);
        }

        #endregion

        #region Rx discontinue and cancel

        /// <summary>
        /// Holds one prescription scenario. Medication is the patient medication id and Visit is
        /// today's visit, where discontinues are recorded.
        /// </summary>
        private sealed class Rx
        {
            public CompositionRoot Root;
            public Guid Patient, Provider, Site, Visit, Medication, Pharmacy;
            public ObjectContext Context() => Root.DBContext.GetObjectContext("rx");
            public IRxDiscontinueCancelService Service() => Root.GetInstance<IRxDiscontinueCancelService>();
        }

        /// <summary>
        /// Amoxicillin prescribed electronically 10 days ago by Dr. Adams (cancel-enabled at the site) to Main St
        /// Pharmacy, and today's visit.
        /// </summary>
        private static Rx SeedRx()
        {
            var r = new Rx { Root = TestRoot.Create() };
            using (ObjectContext oc = r.Context())
            {
                Guid noteType = Guid.NewGuid();
                r.Patient = NewPatient(oc);
                r.Site = Guid.NewGuid();
                // Service level 16 at the site. The cancel-prescriber fact expects this provider
                // listed and a level-1 provider at the same site left out.
                r.Provider = NewProvider(oc, "Adams", r.Site, 16);
                // The prescribing visit carries the provider and site that the mapped item
                // reports.
                Visit prescribed = NewVisit(oc, r.Patient, Today.AddDays(-10), noteType);
                prescribed.ProviderUid = r.Provider;
                prescribed.ServiceSiteUid = r.Site;
                Visit today = NewVisit(oc, r.Patient, Today, noteType);
                today.ProviderUid = r.Provider;
                today.ServiceSiteUid = r.Site;
                r.Visit = today.VisitUid;

                ListPharmacy pharmacy = new ListPharmacyFactory(oc).CreateObject();
                pharmacy.Name = "Main St Pharmacy";
                r.Pharmacy = pharmacy.PharmacyUid;

                // Medication 2001 with mnId 777, the number the reaction discontinue puts on the
                // new allergy question.
                RelPatientMedication medication = NewHistoryMedication(oc, r.Patient, "Amoxicillin 500 mg capsule", 2001, 777);
                MedicationSIG sig = medication.MedicationSIG;
                sig.ProviderUid = r.Provider;
                sig.PharmacyUid = r.Pharmacy;
                // Quantity "1" and frequency "three times daily" build the expected description
                // "Amoxicillin 500 mg capsule, 1 three times daily". Duration 10 does not appear
                // in it.
                SIGDetail detail = new SIGDetailFactory(oc).CreateObject();
                detail.MedicationSIGUid = sig.MedicationSIGUid;
                detail.Quantity = "1";
                detail.Frequency = "three times daily";
                detail.Duration = 10;
                // An electronically sent prescription to the pharmacy from the visit ten days ago.
                // The mapping fact expects such a medication to be both discontinuable and
                // cancelable.
                RelVisitMedication visitMedication = new RelVisitMedicationFactory(oc).CreateObject();
                visitMedication.VisitUid = prescribed.VisitUid;
                visitMedication.MedicationSIGUid = sig.MedicationSIGUid;
                visitMedication.PharmacyUid = r.Pharmacy;
                visitMedication.Prescribed = true;
                visitMedication.FulfillmentMethod = RelVisitMedication.FulfillmentMethods.Erx;
                visitMedication.Status = RelVisitMedication.Statuss.Sent;
                // Links the patient medication to this prescription by uid.
                medication.RelVisitMedicationUid = visitMedication.RelVisitMedicationUid;
                r.Medication = medication.RelPatientMedicationUid;
                oc.SaveChanges();
            }
            return r;
        }

        /// <summary>
        /// The returned id is the person's uid, which also keys the provider. The directory row
        /// places the provider at the site with the given service level.
        /// </summary>
        private static Guid NewProvider(ObjectContext oc, string lastName, Guid site, int serviceLevel)
        {
            Person person = new PersonFactory(oc).CreateObject();
            person.FirstName = "Ann";
            person.LastName = lastName;
            Provider provider = new ProviderFactory(oc).CreateObject(person.PersonUid);
            provider.ProviderRoleID = (short)Provider.ProviderRoleIDs.Provider;
            provider.ProviderLicense = (short)Provider.ProviderLicenses.EMR;
            ProviderDirectory directory = new ProviderDirectoryFactory(oc).CreateObject();
            directory.ProviderUid = person.PersonUid;
            directory.ServiceSiteUid = site;
            directory.ServiceLevel = serviceLevel;
            return person.PersonUid;
        }

        [Fact]
        public void BuildsTheDiscontinueAndCancelItemOfAMedication()
        {
            Rx r = SeedRx();
            ObjectContext oc = r.Context();

            // Maps the medication against today's visit. Provider, site and pharmacy come back as
            // seeded, and a start ten days ago is not a future start.
            RxHistoryDiscontinueCancelItemDto item = r.Service().MapRelPatientMedication(
                oc.GetObject<RelPatientMedication>(r.Medication), oc.GetObject<Visit>(r.Visit));

            Assert.Equal("Amoxicillin 500 mg capsule", item.DrugName);
            Assert.Equal("Amoxicillin 500 mg capsule, 1 three times daily", item.Description);
            Assert.Equal(Today.AddDays(-10), item.StartDate);
            Assert.False(item.IsFutureStartDate);
            Assert.True(item.CanDiscontinueMedication);
            Assert.Empty(item.DiscontinueMedicationErrors);
            Assert.True(item.CanCancelMedication);
            Assert.Empty(item.CancelMedicationErrors);
            Assert.Equal(r.Provider, item.ProviderId);
            Assert.Equal(r.Site, item.ServiceSiteId);
            Assert.Equal(r.Pharmacy, item.PharmacyId);
            Assert.Equal("Main St Pharmacy", item.Pharmacy.Name);

            // A medication with no SIG is created in the context only and never saved. Mapping it
            // is expected to give exactly one discontinue error saying its status is unknown.
            RelPatientMedication noSig = new RelPatientMedicationFactory(oc).CreateObject();
            noSig.PatientUid = r.Patient;
            RxHistoryDiscontinueCancelItemDto unknown = r.Service().MapRelPatientMedication(noSig, oc.GetObject<Visit>(r.Visit));
            Assert.False(unknown.CanDiscontinueMedication);
            Assert.Contains("status is unknown", Assert.Single(unknown.DiscontinueMedicationErrors));
        }

        [Fact]
        public void DiscontinuesForAReactionAndRecordsTheDrugAllergy()
        {
            Rx r = SeedRx();
            Guid rash = Guid.NewGuid();
            using (ObjectContext oc = r.Context())
            {
                // Discontinues for a reaction with notes, today's stop date, one reaction answer
                // and allergy notes, then saves that context.
                r.Service().DiscontinueRxMedication(oc, oc.GetObject<RelPatientMedication>(r.Medication), oc.GetObject<Visit>(r.Visit),
                    SystemGuid.DiscontinueReason_Reaction, "Rash on day 3", Today, new List<DrugReactionDto> { new DrugReactionDto { AnswerId = rash, Name = "Rash" } }, "Itching");
                oc.SaveChanges();
            }

            ObjectContext read = r.Context();
            RelPatientMedication medication = read.GetObject<RelPatientMedication>(r.Medication);
            Assert.Equal("Rash on day 3", medication.Notes);
            Assert.Equal((NeoDate)Today, medication.OverallStopDate);
            Assert.Equal(SystemGuid.DiscontinueReason_Reaction, medication.MedicationSIG.DiscontinueReasonUid);
            Assert.Equal(r.Visit, medication.MedicationSIG.VisitUid);
            // The full SIG text becomes the drug name followed by "; D/C Reason: Reaction".
            Assert.Equal("Amoxicillin 500 mg capsule; D/C Reason: Reaction", medication.MedicationSIG.FullTextSIG);
            // The reaction is recorded as a single drug allergy history carrying the allergy
            // notes. Its one detail has the reaction answer and the drug name as question name.
            PatientHistory allergy = Assert.Single(new PatientHistoryFactory(read).Find("PatientUid = {0}", r.Patient));
            Assert.Equal(SystemGuid.HistoryGroupDrugAllergy, allergy.HistoryGroupUid);
            Assert.Equal("Drug Allergy", allergy.HistoryGroupName);
            Assert.Equal("Itching", allergy.Notes);
            PatientHistoryDetail reaction = Assert.Single(allergy.PatientHistoryDetailPatientHistory);
            Assert.Equal(rash, reaction.AnswerUid);
            Assert.Equal("Amoxicillin 500 mg capsule", reaction.QuestionName);
            ListQuestion question = read.GetObject<ListQuestion>(reaction.QuestionUid);
            Assert.Equal("DrugName", question.FDBIDType);
            // The new question identifies the drug by name, with the SIG's mnId 777 stored as its
            // FDB_HIC_SEQN.
            Assert.Equal(777, question.FDB_HIC_SEQN);
        }

        [Fact]
        public void ListsThePrescribersThatCanCancel()
        {
            Rx r = SeedRx();
            using (ObjectContext oc = r.Context())
            {
                // A second provider at the same site with service level 1.
                NewProvider(oc, "Baker", r.Site, 1);
                oc.SaveChanges();
            }

            List<ProviderDto> prescribers = r.Service().GetAuthorizedPrescribersThatHaveCancelCapabilities(r.Context());

            // Only the level-16 provider is returned, with its last name.
            Assert.Equal(new[] { r.Provider }, prescribers.Select(p => p.Id));
            Assert.Equal("Adams", prescribers[0].LastName);
        }

        #endregion
    }
}
