/*
 * Tests the validation rules and error paths of the clinical services: drug screening, HCC disease
 * reports, FND visit comments, immunization history and Rx discontinue. Each fact seeds its own
 * data, takes the service from that seed, and compares the first error text of a CommandResult, or
 * the stored records, with exact expected values. Writes run in a using context that calls
 * SaveChanges. Reads then use a new context, so they see what was stored rather than objects still
 * held in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.FNC.Rx;
using AppService.Core.Models.FND.History;
using AppService.Core.Models.FND.VisitComment;
using AppService.Core.Models.HCCDisease;
using AppService.Core.Models.Medication;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Exceptions;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>The rules and error paths that the clinical jobs rest on.</summary>
    public partial class ClinicalTests
    {
        #region Drug screening rules

        [Fact]
        public void ScreeningAnUnknownVisitFails()
        {
            Screening s = SeedScreening();

            // A random visit id matches no visit, so the service returns a failed result whose
            // first error is "visitId is invalid"; it does not throw.
            CommandResult<DrugScreeningResultDto> result = s.Root.GetInstance<IDrugScreeningAdditionalService>()
                .GetMedicalConditionScreeningResultFromVisitDiagnosis(s.Context(), User, s.Patient, Guid.NewGuid(), s.Diagnosis);

            Assert.False(result.IsSuccess);
            Assert.Equal("visitId is invalid", result.GetFirstError());
        }

        #endregion

        #region HCC rules

        [Fact]
        public void AnUnrestrictedReportCountsEveryVisit()
        {
            Hcc h = SeedHcc();

            // A null restriction list excludes no visit, so every seeded visit counts toward the
            // current-year total of 0.637, compared to three decimals.
            HCCDiseaseReportDto report = h.Service().HCCResultReport(h.Context(), null, h.Patient, h.Visit, DateTime.Now);

            Assert.Contains("Chronic Obstructive Pulmonary Disease", report.DiseaseResultItem.Select(i => i.CategoryName));
            Assert.Equal(0.637, report.HCCDiseaseTotal.CurrentYear.Value, 3);
        }

        [Fact]
        public void ADiagnosisRecordedTwiceThisYearCountsOnlyInTheCurrentYear()
        {
            Hcc h = SeedHcc();
            using (ObjectContext oc = h.Context())
            {
                PatientProblemDiagnosisHistory first = History(oc, h.Patient, h.Visit, "I70.0", "Atherosclerosis of aorta", 108, 0.288m, Today);
                // The second record takes the first one's GroupingUid, so the two form one group,
                // and their 0.288 weight must be counted once, not as 0.576.
                History(oc, h.Patient, h.Visit, "I70.0", "Atherosclerosis of aorta", 108, 0.288m, Today).GroupingUid = first.GroupingUid;
                oc.SaveChanges();
            }

            HCCDiseaseReportDto report = h.Service().HCCResultReport(h.Context(), new List<Guid> { h.Restricted }, h.Patient, h.Visit, DateTime.Now);

            HCCResultItemDto vascular = Assert.Single(report.DiseaseResultItem, i => i.CategoryName == "Vascular Disease");
            Assert.Equal(0.288, vascular.CurrentYear.Value, 3);
            // Both records are dated Today, so the weight shows only in CurrentYear and
            // ActiveHistory stays at zero.
            Assert.Equal(0.0, vascular.ActiveHistory.Value, 3);
        }

        [Fact]
        public void ACodeWithoutACategoryHasNoValue()
        {
            Hcc h = SeedHcc();

            // The seeded data gives "Z00.00" no HCC category, so its value is zero.
            Assert.Equal(0.0, h.Service().HCCDiseaseValueForDisease(h.Context(), h.Patient, "Z00.00"), 3);
        }

        #endregion

        #region FND visit comment rules

        [Fact]
        public void AnUnknownTileOrVisitFails()
        {
            Note n = SeedNote();
            ObjectContext oc = n.Context();

            // Each call gets one bad id: read has an unknown tile, write has an unknown tile on
            // the real visit, and noVisit has a real tile with an unknown visit.
            CommandResult<FndVisitCommentDto> read = n.Service().GetContent(oc, oc.GetObject<Visit>(n.Current), null, User, Guid.NewGuid());
            CommandResult<FndVisitCommentDto> write = n.Service().UpdateContent(oc, n.Current, Guid.NewGuid(), new FndVisitCommentDto());
            CommandResult<FndVisitCommentDto> noVisit = n.Service().UpdateContent(oc, Guid.NewGuid(), SystemGuid.FndCCHPITileUid, new FndVisitCommentDto());

            // GetContent and UpdateContent word the tile error differently, "tileId" against
            // "FndTileId", so each text is checked exactly.
            Assert.Equal("tileId is invalid", read.GetFirstError());
            Assert.Equal("FndTileId is invalid", write.GetFirstError());
            Assert.Equal("visitId is invalid", noVisit.GetFirstError());
        }

        [Fact]
        public void ACompletedVisitGetsANewComment()
        {
            Note n = SeedNote();
            using (ObjectContext oc = n.Context())
            {
                // Marks the seeded current visit as completed, so UpdateContent must leave its
                // existing comment untouched.
                oc.GetObject<Visit>(n.Current).IsCompleted = true;
                oc.SaveChanges();
            }

            n.Service().UpdateContent(n.Context(), n.Current, SystemGuid.FndServicesOrderedTileUid, new FndVisitCommentDto { CurrentComment = "<p>CBC</p>" });

            Visit visit = n.Context().GetObject<Visit>(n.Current);
            // The completed visit ends up with two comments: the old one keeps its CC text with no
            // SO text, and the new last one holds the services-ordered text.
            Assert.Equal(2, visit.VisitCommentVisit.Count);
            Assert.Equal("<p>CBC</p>", visit.GetLastVisitComment().SOCommentHTML);
            Assert.Null(visit.VisitCommentVisit.Single(c => c.CCCommentHTML == "<p>Current CC</p>").SOCommentHTML);
        }

        /// <summary>Candidate slip: with no NOS configuration an unmatched diagnosis threw; it now gets its own heading.</summary>
        [Fact]
        public void ADiagnosisNoTileTakesGetsItsOwnHeadingInThePlan()
        {
            Note n = SeedNote();
            using (ObjectContext oc = n.Context())
            {
                // Deactivates every configuration named NOS, so no tile takes the seeded
                // diagnosis.
                foreach (ListDxTileConfiguration configuration in new ListDxTileConfigurationFactory(oc).FindAllObjects().Where(c => c.Name == "NOS"))
                {
                    configuration.Inactive = true;
                }
                oc.SaveChanges();
            }

            FndVisitCommentDto dto = Content(n, SystemGuid.FndPlanTileUid);

            // The unmatched diagnosis must close the plan text under its own h4 heading, after an
            // empty paragraph.
            Assert.EndsWith("<p></p><h4>General exam</h4><p>Routine labs</p>", dto.PlanTextPlusDST);
        }

        #endregion

        #region Immunization history rules

        [Fact]
        public void ABatchStopsAtTheFirstFailingEntryAndSavesNothing()
        {
            Immz i = SeedImmz();

            // The first entry is valid and the second names an unknown vaccine, so the failure
            // comes partway through the batch.
            CommandResult<UpdateImmunizationHistoryResponseDto> result = i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, i.Visit, User, new[]
            {
                new ImmunizationHistoryDto { VaccineId = i.Flu, AdministeredDate = Today },
                new ImmunizationHistoryDto { VaccineId = Guid.NewGuid(), AdministeredDate = Today }
            }, null);

            Assert.False(result.IsSuccess);
            Assert.Equal("The vaccine was not found.", result.GetFirstError());
            // Not even the valid Flu entry is stored, so the batch is all or nothing.
            Assert.Empty(HistoriesOf(i));
        }

        /// <summary>Slip mended: the flag was overwritten by each entry, so a batch ending with a drug-less vaccine lost it.</summary>
        [Fact]
        public void AnyEntryOfTheBatchWithADrugAsksForDrugScreening()
        {
            Immz i = SeedImmz();

            // Order matters: the entry with a drug comes first and Flu comes last, so the flag
            // must reflect the whole batch and not only its last entry.
            CommandResult<UpdateImmunizationHistoryResponseDto> result = i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, i.Visit, User, new[]
            {
                new ImmunizationHistoryDto { VaccineId = i.Mmr, AdministeredDate = Today },
                new ImmunizationHistoryDto { VaccineId = i.Flu, AdministeredDate = Today }
            }, null);

            Assert.True(result.Value.ShouldRunDrugScreening);
        }

        [Fact]
        public void AnEntryOfAnotherCompletedVisitCannotBeRemoved()
        {
            Immz i = SeedImmz();
            Guid otherVisit;
            using (ObjectContext oc = i.Context())
            {
                // A second completed visit forty days back holds the entry, and the removal is
                // then attempted from the seeded visit.
                Visit visit = NewVisit(oc, i.Patient, Today.AddDays(-40), Guid.NewGuid());
                visit.IsCompleted = true;
                otherVisit = visit.VisitUid;
                oc.SaveChanges();
            }
            i.Service().UpdateImmunizationHistory(i.Context(), i.Patient, otherVisit, User,
                new[] { new ImmunizationHistoryDto { VaccineId = i.Flu, AdministeredDate = Today.AddDays(-40) } }, null);
            Guid id = HistoriesOf(i).Single().ImmunizationHistoryUid;

            CommandResult<bool> result = i.Service().DeleteImmunizationHistory(i.Context(), i.Patient, i.Visit, User,
                new ImmunizationHistoryDeleteDto { ImmunizationHistoryId = id });

            Assert.Equal("The immunization was recorded in a completed visit note and cannot be removed.", result.GetFirstError());
            // The record is still there and its IsDelete flag is still false.
            Assert.False(HistoriesOf(i).Single().IsDelete);
        }

        [Fact]
        public void LooksUpTheVaccinesOfATypeAndTheTypesOfAProcedure()
        {
            Immz i = SeedImmz();
            ObjectContext oc = i.Context();
            Guid fluType = oc.GetObject<ListVaccine>(i.Flu).TypeofVaccineUid;

            Assert.Equal(new[] { i.Flu }, i.Service().GetVaccines(oc, fluType).Value);
            Assert.Equal(new[] { fluType }, i.Service().GetProcedureTypeofVaccines(oc, i.FluProcedure).Value.TypeofVaccineIds);
            // An empty type id gives a failed result with a message, not an empty list.
            Assert.Equal("Invalid parameter, 'TypeofVaccineId'. Must not be empty!", i.Service().GetVaccines(oc, Guid.Empty).GetFirstError());
        }

        #endregion

        #region Rx discontinue and cancel rules

        /// <summary>
        /// Each call uses its own context and saves, so a later call sees the stored result of an
        /// earlier one; the reaction list holds one "Rash" answer.
        /// </summary>
        private static void Discontinue(Rx r, Guid medication, Guid reason)
        {
            using (ObjectContext oc = r.Context())
            {
                r.Service().DiscontinueRxMedication(oc, oc.GetObject<RelPatientMedication>(medication), oc.GetObject<Visit>(r.Visit),
                    reason, "Stopped", Today, new List<DrugReactionDto> { new DrugReactionDto { AnswerId = Guid.NewGuid(), Name = "Rash" } }, null);
                oc.SaveChanges();
            }
        }

        [Fact]
        public void ADiscontinuedMedicationCannotBeDiscontinuedAgain()
        {
            Rx r = SeedRx();
            Discontinue(r, r.Medication, SystemGuid.DiscontinueReason_Refilled);

            // A second discontinue throws DeveloperException even with a different reason, instead
            // of returning an error result.
            Assert.Throws<DeveloperException>(() => Discontinue(r, r.Medication, SystemGuid.DiscontinueReason_Reaction));
        }

        [Fact]
        public void AnotherReasonRecordsNoAllergy()
        {
            Rx r = SeedRx();

            Discontinue(r, r.Medication, SystemGuid.DiscontinueReason_Refilled);

            ObjectContext read = r.Context();
            // With the Refilled reason, the SIG text gains "; D/C Reason: Refilled" and no patient
            // history row is created.
            Assert.Equal("Amoxicillin 500 mg capsule; D/C Reason: Refilled", read.GetObject<RelPatientMedication>(r.Medication).MedicationSIG.FullTextSIG);
            Assert.Empty(new PatientHistoryFactory(read).Find("PatientUid = {0}", r.Patient));
        }

        [Fact]
        public void ADrugAlreadyOnTheAllergyListIsNotAddedTwice()
        {
            Rx r = SeedRx();
            Guid second;
            using (ObjectContext oc = r.Context())
            {
                // A second amoxicillin medication gets a SIG detail and a prescription on a visit
                // three days earlier, so it can be discontinued like the seeded one.
                RelPatientMedication other = NewHistoryMedication(oc, r.Patient, "Amoxicillin 250 mg capsule", 2002, 777);
                new SIGDetailFactory(oc).CreateObject().MedicationSIGUid = other.MedicationSIGUid;
                RelVisitMedication prescribed = new RelVisitMedicationFactory(oc).CreateObject();
                prescribed.VisitUid = NewVisit(oc, r.Patient, Today.AddDays(-3), Guid.NewGuid()).VisitUid;
                prescribed.MedicationSIGUid = other.MedicationSIGUid;
                second = other.RelPatientMedicationUid;
                oc.SaveChanges();
            }

            Discontinue(r, r.Medication, SystemGuid.DiscontinueReason_Reaction);
            Discontinue(r, second, SystemGuid.DiscontinueReason_Reaction);

            // Two reaction discontinues of amoxicillin products leave a single patient history
            // row.
            Assert.Single(new PatientHistoryFactory(r.Context()).Find("PatientUid = {0}", r.Patient));
        }

        [Fact]
        public void AHistoryMedicationCannotBeDiscontinued()
        {
            Rx r = SeedRx();
            Guid history;
            using (ObjectContext oc = r.Context())
            {
                // This medication is made only as history, with no visit prescription behind it.
                history = NewHistoryMedication(oc, r.Patient, "Aspirin 81 mg tablet", 3001).RelPatientMedicationUid;
                oc.SaveChanges();
            }
            ObjectContext read = r.Context();

            bool can = r.Service().CanDiscontinueRxMedication(read.GetObject<RelPatientMedication>(history), read.GetObject<Visit>(r.Visit), out List<string> errors);

            Assert.False(can);
            Assert.Equal(new[] { "Discontinue Rx is not available.  The medication was entered in the history. It is not associated with a visit note and prescription." }, errors);
        }

        [Fact]
        public void TheDiscontinueInputNeedsAReasonAndAStopDateNotBeforeTheStart()
        {
            Rx r = SeedRx();
            var errors = new List<string>();

            // The stop date is one day before the start and the reason is null; both errors are
            // reported, stop date first and then reason.
            bool valid = r.Service().CanDiscontinueRxMedicationValidateInputParams(Today, Today.AddDays(-1), null, errors);

            Assert.False(valid);
            Assert.Equal(new[] { "StopDate cannot come before the StartDate.", "Please select a discontinue reason." }, errors);
        }

        #endregion
    }
}
