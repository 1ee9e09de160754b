using System;
using System.Collections.Generic;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.MessageRxRefillData;
using Neo.Core;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
    /// <summary>
    /// E-prescribing checks on a patient's prescribed medications.
    /// </summary>
    public interface IPrescribeService
    {
        /// <summary>
        /// True when a CancelRx can be sent to the pharmacy for the medication's prescription;
        /// otherwise the reasons are in errors (never null).
        /// </summary>
        bool CanCancelRxMedication(RelPatientMedication relPatientMedication, out List<string> errors);

        /// <summary>
        /// Turns an accepted refill item (AcceptRefillRequest 1) into an accept with changes (2)
        /// when the renewed medication differs from the prescription the pharmacy asked to refill.
        /// </summary>
        void SetAcceptWithChangesRequest(ObjectContext objectContext, RxRefillItem rxRefillItem, Guid patientUid);

        /// <summary>
        /// True when the refill response can be sent: EPrescribeWarnings finds nothing that blocks
        /// it.
        /// </summary>
        bool ValidateRxRefill(ObjectContext objectContext, RxRefillItem rxRefillItem, Guid patientUid, Guid currentUserGuid);

        /// <summary>
        /// The problems that block the refill response; with includeAdvisories, also the notes
        /// that do not block it.
        /// </summary>
        List<string> EPrescribeWarnings(ObjectContext objectContext, RxRefillItem rxRefillItem, Guid patientUid, Guid currentUserGuid, bool includeAdvisories);

        /// <summary>
        /// True when the answer would replace a controlled substance with changes, which an
        /// electronic refill response may not do.
        /// </summary>
        bool IsIllegalEPCSReplace(int acceptRefillRequest, RelVisitMedication relVisitMedication);

        /// <summary>
        /// Submits the visit medication as a new electronic prescription to the given pharmacy
        /// (its own pharmacy when null); null when it cannot go electronically.
        /// </summary>
        TransmissionOutbound SubmitERx(Visit visit, Guid currentUserGuid, ListPharmacy pharmacy, RelVisitMedication relVisitMedication);
    }
}
