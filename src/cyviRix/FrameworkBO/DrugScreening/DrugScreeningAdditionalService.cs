/*
 * Runs drug screening for a visit against either a visit diagnosis or an allergy history item and
 * returns the outcome as a DTO. Each public entry point takes the patient from the visit and hands
 * off to one of two private helpers. Both helpers follow one path. The parameters factory builds
 * screening parameters from the user, patient, visit and item in the given object context. The
 * screening service then runs them in that same context, and the results are mapped to
 * DrugScreeningResultDto. Only the id-based overload looks the visit up itself, returning a
 * failure result when it is not found.
 */
using AppService.Core.Models.Medication;
using AppService.Frameworks.Core.Extensions;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Util.RxFDB;
using cyviRix.Prm.BusinessObject;
using Neo.Extensions;

namespace cyviRix.FrameworkBO.DrugScreening {
    public class DrugScreeningAdditionalService : IDrugScreeningAdditionalService {
        private readonly IDrugScreeningParametersFactory _drugScreeningParametersFactory;
        private readonly IDrugScreeningService _drugScreeningService;

        public DrugScreeningAdditionalService(IDrugScreeningParametersFactory drugScreeningParametersFactory,
                                              IDrugScreeningService drugScreeningService) {
            _drugScreeningParametersFactory = drugScreeningParametersFactory;
            _drugScreeningService = drugScreeningService;
        }

        /// <summary>
        /// The diagnosis arrives typed as object and goes straight to the factory's
        /// medical-condition builder; both public diagnosis overloads pass a VisitDiagnosis here.
        /// </summary>
        private DrugScreeningResultDto GetMedicalConditionDrugScreeningResults(Neo.Core.ObjectContext oc, Patient patient,
                                                                               Visit visit, object diagnosisItem,
                                                                               CurrentUserDto user) {
            // Every caller passes visit.Patient, so this check stops a visit without a patient
            // before any parameters are built.
            AppService.Core.Exceptions.Throw.IfNull(patient, "patient");

            DrugScreeningParameters parameters =
                _drugScreeningParametersFactory.CreateForMedicalConditionScreening(user.UserUid, patient, visit,
                                                                                   diagnosisItem, oc);
            DrugScreeningResults results = _drugScreeningService.PerformDrugScreening(oc, parameters);

            var resultDto = results.Map<DrugScreeningResultDto>();
            return resultDto;
        }

        /// <summary>
        /// This function takes patient history details and performs drug screening.
        /// </summary>
        private DrugScreeningResultDto GetAllergyDrugScreeningResults(Neo.Core.ObjectContext oc, Patient patient, Visit visit,
                                                               PatientHistoryDetail allergyItem, CurrentUserDto user) {
            AppService.Core.Exceptions.Throw.IfNull(patient, "patient");

            DrugScreeningParameters parameters =
                _drugScreeningParametersFactory.CreateForAllergyScreening
                    (user.UserUid, patient, visit, allergyItem, oc);

            DrugScreeningResults results = _drugScreeningService.PerformDrugScreening(oc, parameters);

            var resultDto = results.Map<DrugScreeningResultDto>();
            return resultDto;
        }

        public CommandResult<DrugScreeningResultDto> GetMedicalConditionScreeningResultFromVisitDiagnosis
            (Neo.Core.ObjectContext objectContext, CurrentUserDto user, System.Guid patientId, System.Guid visitId, System.Guid visitDiagnosisId) {
            Visit visit = objectContext.GetObject<Visit>(visitId);

            if (visit == null)
                return CommandResult.Failure<DrugScreeningResultDto>("visitId is invalid");

            // Searching visit.VisitDiagnosisVisit ties the lookup to this visit, so the diagnosis
            // id must belong to one of its diagnoses.
            VisitDiagnosis visitDiagnosis =
                visit.VisitDiagnosisVisit.FindFirst("VisitDiagnosisUid = {0}", visitDiagnosisId);

            // The helper returns a plain DTO, so this return compiles only through an implicit
            // conversion into CommandResult<DrugScreeningResultDto>.
            return GetMedicalConditionDrugScreeningResults(objectContext, visit.Patient, visit, visitDiagnosis, user);
        }

        /// <summary>
        /// For callers that already hold the loaded Visit and VisitDiagnosis; it skips the id
        /// lookups and the invalid-visit failure.
        /// </summary>
        public CommandResult<DrugScreeningResultDto> GetMedicalConditionScreeningResultFromVisitDiagnosis(Neo.Core.ObjectContext objectContext,
                                                                                                           CurrentUserDto user,
                                                                                                           Visit visit,
                                                                                                           VisitDiagnosis visitDiagnosis) {
            return GetMedicalConditionDrugScreeningResults(objectContext, visit.Patient, visit, visitDiagnosis, user);
        }

        /// <summary>
        /// Binds to the private helper by its different parameter list, reordering the arguments
        /// and adding the patient taken from the visit.
        /// </summary>
        public CommandResult<DrugScreeningResultDto> GetAllergyDrugScreeningResults(Neo.Core.ObjectContext objectContext, CurrentUserDto user,
                                                                                    Visit visit, PatientHistoryDetail allergyItem) {
            return GetAllergyDrugScreeningResults(objectContext, visit.Patient, visit, allergyItem, user);
        }
    }
}
