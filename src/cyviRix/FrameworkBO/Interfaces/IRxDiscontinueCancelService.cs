/*
 * Declares the steps of discontinuing a patient's prescribed medication: describing and dating it,
 * mapping it for a visit, checking whether it may be discontinued, and discontinuing it in an
 * ObjectContext.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.Common;
using AppService.Core.Models.FNC.Rx;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Discontinuing and cancelling a patient's prescribed medications.
    /// </summary>
    public interface IRxDiscontinueCancelService
    {
        string FormatPatientMedicationDescription(RelPatientMedication relPatientMedication);
        DateTime GetMedicationStartDate(RelPatientMedication source);
        RxHistoryDiscontinueCancelItemDto MapRelPatientMedication(RelPatientMedication source, Visit visit);
        /// <summary>
        /// Takes the caller's errors list instead of handing one back.
        /// </summary>
        bool CanDiscontinueRxMedicationValidateInputParams(DateTime startDate, DateTime? endDate, Guid? discontinueReasonId, List<string> errors);
        /// <summary>
        /// Unlike the input check, this hands back its own error list through out.
        /// </summary>
        bool CanDiscontinueRxMedication(RelPatientMedication relPatientMedication, Visit visit, out List<string> errors);
        List<ProviderDto> GetAuthorizedPrescribersThatHaveCancelCapabilities(ObjectContext oc);
        /// <summary>
        /// Takes the reason id, text, end date and drug reactions, and returns nothing.
        /// </summary>
        void DiscontinueRxMedication(ObjectContext oc, RelPatientMedication relPatientMedication, Visit visit, Guid discontinueReasonId, string discontinueText, DateTime discontinueEndDate, List<DrugReactionDto> drugReactions, string drugReactionText);
    }
}
