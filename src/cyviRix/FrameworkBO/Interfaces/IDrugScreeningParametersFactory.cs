using Neo.Core;
using System;
using System.Collections.Generic;
using cyviRix.FrameworkBO.Util.RxFDB;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// This factory class creates new DrugScreeningParameters.  It also handles an errata:
    /// where the rxfdb tables used to do medical conditions screens don't have any entities
    /// tied to the approximate equivalent of a Visit.  So they have to be simulated.
    /// The main web service for all drug screens for the "new" rx drug screening service is the
    /// .PerformDrugScreening method of the DrugScreeningService, which takes the created parameters
    /// as its argument.
    /// </summary>
    public interface IDrugScreeningParametersFactory
    {
        /// <summary>
        /// Each kind of screen has one overload that takes an explicit provider uid and a context,
        /// and one that takes cached inputs.
        /// </summary>
        DrugScreeningParameters CreateForAllergyScreening(Guid? providerUid, Patient patient, Visit visit, PatientHistoryDetail patientHistoryDetail, ObjectContext objectContext);

        /// <summary>
        /// This overload reads its context, pregnancy and lactation lists and provider from the
        /// cached inputs.
        /// </summary>
        DrugScreeningParameters CreateForAllergyScreening(Patient patient, Visit visit, PatientHistoryDetail patientHistoryDetail, IDrugScreeningParametersFactoryCachedInputs cachedInputs);

        /// <summary>
        /// The diagnosisItem will be of VisitDiagnosIs or PatientProblem type.  Currently, only
        /// VisitDiagnosis is supported (PatientProblem uses the older drug screening, it's not hard to make it 
        /// use the newer service.)
        /// </summary>
        DrugScreeningParameters CreateForMedicalConditionScreening(Guid? providerUid, Patient patient, Visit visit, Object diagnosisItem, ObjectContext objectContext);

        /// <summary>
        /// The ProviderUid is inferred from the provider on the visit.
        /// The diagnosisItem will be of VisitDiagnosIs or PatientProblem type.  Currently, only
        /// VisitDiagnosis is supported (PatientProblem uses the older drug screening, it's not hard to make it 
        /// use the newer service.)
        /// </summary>
        DrugScreeningParameters CreateForMedicalConditionScreening(Patient patient, Visit visit, Object diagnosisItem, IDrugScreeningParametersFactoryCachedInputs cachedInputs);

        /// <summary>
        /// The new drug is screened against drugList, and medicationSIGUid names the sig being
        /// written.
        /// </summary>
        DrugScreeningParameters CreateForNewRx(Guid? providerUid, DrugItem newDrug, List<DrugItem> drugList, Patient patient, Visit visit, DateTime visitDate, Guid medicationSIGUid, ObjectContext objectContext);

        /// <summary>
        /// Same as the previous overload, but the context and provider come from the cached inputs.
        /// </summary>
        DrugScreeningParameters CreateForNewRx(DrugItem newDrug, List<DrugItem> drugList, Patient patient, Visit visit, DateTime visitDate, Guid medicationSIGUid, IDrugScreeningParametersFactoryCachedInputs cachedInputs);

        /// <summary>
        /// Takes several sig ids instead of one, for a new drug that has more than one sig.
        /// </summary>
        DrugScreeningParameters CreateForNewRx(DrugItem newDrug, List<DrugItem> drugList, Patient patient, Visit visit, DateTime visitDate, List<Guid> medicationSigIds, IDrugScreeningParametersFactoryCachedInputs cachedInputs);

        /// <summary>
        /// "SingleMedication" refers to a single (i.e. not already present in the visit or med list) new medicaiton being assessed for allergies to the patient.  
        /// There are other drug screening services for this kind of search, they just only take a single item at a time, rather than a parameters structure.
        /// </summary>
        DrugScreeningParameters CreateForSingleMedicationAllergyScreening(Guid? providerUid, Patient patient, Visit visit, DrugItem newDrugItem, DateTime visitDate, ObjectContext objectContext);

        /// <summary>
        /// "SingleMedication" refers to a single (i.e. not already present in the visit or med list) new medicaiton being assessed for allergies to the patient.  
        /// There are other drug screening services for this kind of search, they just only take a single item at a time, rather than a parameters structure.
        /// </summary>
        DrugScreeningParameters CreateForSingleMedicationAllergyScreening(Patient patient, Visit visit, DrugItem newDrugItem, DateTime visitDate, IDrugScreeningParametersFactoryCachedInputs cachedInputs);
    }
}
