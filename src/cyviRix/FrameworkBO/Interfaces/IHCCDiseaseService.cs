/*
 * Gathers a patient's problem diagnosis history for HCC scoring and converts history rows or visit
 * diagnoses into HCC DTOs. It also produces totals, reports and a value for one ICD-10 code. The
 * patient queries take a list of restricted visit uids alongside the patient.
 */
using System;
using System.Collections.Generic;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using AppService.Core.Models.HCCDisease;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IHCCDiseaseService
    {
        /// <summary>
        /// asOfDate is nullable here but required by both HCCResultReport overloads.
        /// </summary>
        IEntityObjectList<PatientProblemDiagnosisHistory> LoadPatientProblemDiagnosisHistoryForHCC(ObjectContext objectContext, List<Guid> restrictedVisitUids, Guid patientUid, DateTime? asOfDate);
        double CurrentYearHCCDiseaseTotal(ObjectContext objectContext, List<Guid> restrictedVisitUids, Guid patientUid);
        HCC_Dto GetHCCFromPatientProblemDiagnosisHistory(PatientProblemDiagnosisHistory ppdh);
        HCC_Dto GetHCCFromVisitDiagnosis(VisitDiagnosis visitDx);
        HCCDiseaseReportDto HCCResultReport(ObjectContext objectContext, List<Guid> restrictedVisitUids, Guid patientUid, Guid visitId, DateTime asOfDate);
        /// <summary>
        /// This overload reports on an already loaded history list, such as one from
        /// LoadPatientProblemDiagnosisHistoryForHCC, instead of querying by patient and visit.
        /// </summary>
        HCCDiseaseReportDto HCCResultReport(ObjectContext objectContext, IEntityObjectList<PatientProblemDiagnosisHistory> ppdhList, DateTime asOfDate);

        double HCCDiseaseValueForDisease(
                ObjectContext objectContext,
                Guid patientUid,
                string icd10
        );
    }
}
