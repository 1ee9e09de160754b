/*
 * Screens drugs against a single medical condition taken from a visit diagnosis, or against a
 * single allergy history item, and returns a DrugScreeningResultDto wrapped in a CommandResult.
 */
using AppService.Core.Models.Medication;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDrugScreeningAdditionalService
    {
        /// <summary>
        /// One overload takes patient, visit and diagnosis ids; the other takes already loaded
        /// Visit and VisitDiagnosis entities.
        /// </summary>
        CommandResult<DrugScreeningResultDto> GetMedicalConditionScreeningResultFromVisitDiagnosis(
            ObjectContext objectContext, CurrentUserDto user, Guid patientId, Guid visitId, Guid visitDiagnosisId);
        CommandResult<DrugScreeningResultDto> GetMedicalConditionScreeningResultFromVisitDiagnosis(
            ObjectContext objectContext, CurrentUserDto user, Visit visit, VisitDiagnosis visitDiagnosis);

        CommandResult<DrugScreeningResultDto> GetAllergyDrugScreeningResults(
            ObjectContext objectContext,
            CurrentUserDto user,
            Visit visit,
            PatientHistoryDetail allergyItem);

    }
}
