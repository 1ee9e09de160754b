using System;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDiagnosisAddIn
    {
        /// <summary>
        /// Returns a prompt and a possible replacement diagnosis through out parameters; callers
        /// should read them according to the returned flag.
        /// </summary>
        bool ProcessDiagnosis(DxDto dx, Guid patientUid, out string prompt, out DxDto replaceDx);

        /// <summary>
        /// The prompt is optional and defaults to null.
        /// </summary>
        DxReplacementResults ReplaceDiagnosis(ReplacementReason replacementReason, DxDto dx, string prompt = null);

        /// <summary>
        /// After medical condition update, check for potentially interacting new drug.
        /// </summary>
        void PerformDrugScreening(VisitDiagnosis visitDx);
    }
}
