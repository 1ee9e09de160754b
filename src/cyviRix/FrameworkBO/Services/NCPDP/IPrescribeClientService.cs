/*
 * Declares electronic prescribing operations on patient and visit medications. Change requests,
 * prior authorization info requests and refill requests come as parallel groups of overloads that
 * initialize a message for a patient, select a requested item into a SigwriterResultsDto, create
 * visit medications and send. Each group has a whole-message overload and a per-item overload
 * taking a ChangeRxItem or RxRefillItem. Cancel, ePA transport, workflow removal and
 * change-from-history-only operations sit beside these groups.
 */
using AppService.Core.Models.Medication;
using AppService.Core.Repositories.Medication;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Util;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.MessageRxRefillData;
using Neo.Core;
using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
    public interface IPrescribeClientService
    {
        /// <summary>
        /// haveRpmReferenceUniqueMedicationSig defaults to false when the caller omits it.
        /// </summary>
        RelPatientMedication AddVisitToPatientMedication(RelVisitMedication relVisitMedication, bool haveRpmReferenceUniqueMedicationSig = false);
      

        /// <summary>
        /// refillQuantity and startDate are nullable, so a sig can be requested without either.
        /// rpmMatchGuaranteed is a flag supplied by the caller alongside the rpm argument.
        /// </summary>
        SigwriterResultsDto SigFromRxMedication(ObjectContext objectContext, bool rpmMatchGuaranteed, RelPatientMedication rpm,
            RxMedication rxMedication, ViewSearchDrugsAndSigs vsd, Provider provider, ListPharmacy pharmacy,
            PatienteRxEligibility pex, Guid relVisitMedicationUid, short? refillQuantity, DateTime? startDate);

        /// <summary>
        /// Returns the outbound transmission for the cancel, with the pharmacy, provider,
        /// supervising provider, user and service site all passed as Guids.
        /// </summary>
        TransmissionOutbound SendCancelRx(RelPatientMedication rpm, Guid pharmacyUid, Guid providerUid, Guid supervisingProviderUid, Guid currentUserGuid, Guid serviceSiteUid);


        void InitializeChangeRx(Message_Electronic_Rx_Change_Request msg, Guid patientUid);
        void InitializeChangeRx(Message_Electronic_Rx_Change_Request msg, ChangeRxItem changeRxItem,
            Guid patientUid);
        /// <summary>
        /// Prior authorization info requests reuse the InitializeChangeRx name through overloads
        /// rather than having methods of their own.
        /// </summary>
        void InitializeChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg,Guid patientUid);
        void InitializeChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg, ChangeRxItem changeRxItem,
            Guid patientUid);
        /// <summary>
        /// acceptChangeRequestIndex is nullable, so a selection can be requested without an index.
        /// </summary>
        SigwriterResultsDto SelectRequestedChangeRx(ObjectContext objectContext, ChangeRxItem changeRxItem,
            int? acceptChangeRequestIndex, Guid patientUid);
        Visit CreateChangeRxMedications(Message_Electronic_Rx_Change_Request msg, Guid patientUid,
            Guid currentUserGuid, PRMServerContext serverContext, string customerNumber, ConsentParameters consentParameters);
        /// <summary>
        /// This per-item overload takes an existing Visit as well as returning one.
        /// </summary>
        Visit CreateChangeRxMedications(Message_Electronic_Rx_Change_Request msg, ChangeRxItem changeRxItem,
            Visit visit, Guid patientUid, Guid currentUserGuid, PRMServerContext serverContext, string customerNumber, 
            ConsentParameters consentParameters);
        void SendChangeRx(Message_Electronic_Rx_Change_Request msg, Guid patientUid, Guid currentUserGuid);
        /// <summary>
        /// The per-item send takes the item's index and an isRxWorkflowProcess flag as well as the
        /// item itself.
        /// </summary>
        void SendChangeRx(Message_Electronic_Rx_Change_Request msg, ChangeRxItem changeRxItem,
            int changeRxItemIndex, bool isRxWorkflowProcess, Guid patientUid, Guid currentUserGuid);
        void SendChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg, Guid patientUid, Guid currentUserGuid);
        void SendChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg, ChangeRxItem changeRxItem,
            int changeRxItemIndex, bool isRxWorkflowProcess, Guid patientUid, Guid currentUserGuid);


        /// <summary>
        /// reinitialize defaults to false on both refill initialize overloads.
        /// </summary>
        void InitializeRxRefill(Message_Rx_Refill_Request msg, Guid patientUid, bool reinitialize = false);
        void InitializeRxRefill(Message_Rx_Refill_Request msg, RxRefillItem rxRefillItem,
            Guid patientUid, bool reinitialize = false);
        /// <summary>
        /// As with change requests, the accepted refill request index is nullable.
        /// </summary>
        SigwriterResultsDto SelectRequestedRxRefill(ObjectContext objectContext, RxRefillItem rxRefillItem,
            int? acceptRefillRequestIndex, Guid patientUid);
        Visit CreateRxRefillMedications(Message_Rx_Refill_Request msg, Guid patientUid,
            Guid currentUserGuid, PRMServerContext serverContext, string customerNumber, ConsentParameters consentParameters);
        Visit CreateRxRefillMedications(Message_Rx_Refill_Request msg, RxRefillItem rxRefillItem,
            Visit visit, Guid patientUid, Guid currentUserGuid, PRMServerContext serverContext, string customerNumber,
            ConsentParameters consentParameters);
        void SendRxRefill(Message_Rx_Refill_Request msg, Guid patientUid, Guid currentUserGuid);
        void SendRxRefill(Message_Rx_Refill_Request msg, RxRefillItem rxRefillItem,
            int rxRefillItemIndex, bool isRxWorkflowProcess, Guid patientUid, Guid currentUserGuid);

        void RemoveRxWorkflow(RelVisitMedication rvm, string loginName, Guid loginUid);

        /// <summary>
        /// rvmIdMapping is an out list of Guid pairs returned alongside the medications, so the
        /// caller receives both from one call.
        /// </summary>
        List<RelVisitMedication> GetRxWorkflowVisitMedications(ObjectContext objectContext, List<Guid> relVisitMedicationIds,
            string clientId, Guid loginUid, string loginName, ConsentParameters consentParameters, 
            PRMServerContext serverContext, out List<(Guid, Guid)> rvmIdMapping);

        Visit GetChangeRxFromHistoryOnlyVisit(ObjectContext oc, Guid patientId, Guid visitId,
            Guid serviceSiteId, Guid serviceSiteTypeId, Guid currentUserId);

        /// <summary>
        /// Returns a CommandResult wrapping the start response DTO. ConsentParameters is written
        /// fully qualified here.
        /// </summary>
        AppService.Frameworks.Validation.CommandResult<
            StartChangeFromHistoryOnlyResponseDto> StartChangePrescriptionFromHistoryOnly(
               ObjectContext oc, Guid patientId, Guid visitId, Guid relPatientMedicationId, Guid currentUserId,
               AppService.Core.Repositories.Medication.ConsentParameters consentParameters);

        /// <summary>
        /// Takes the SigwriterResultsDto prescription, the id of the rpm to discontinue, the server
        /// context, the customer number and a corepoint client utility, and wraps the outcome in a
        /// CommandResult.
        /// </summary>
        AppService.Frameworks.Validation.CommandResult<
            ChangePrescriptionFromHistoryOnlyResponseDto> ChangePrescriptionFromHistoryOnly(
                ObjectContext oc, Guid patientId, Guid visitId, Guid discontinueRpmId,
                Guid currentUserId, SigwriterResultsDto prescription,
                AppService.Core.Repositories.Medication.ConsentParameters consentParameters,
                PRMServerContext serverContext, string customerNumber, ICorepointClientUtil corepointClientUtil);

        /// <summary>
        /// Warnings come back through the out list. SendePATransport returns the outbound
        /// transmission, while ValidateePATransport below returns only a bool.
        /// </summary>
        TransmissionOutbound SendePATransport(RelVisitMedication rvm, Guid currentUserGuid,
            out List<string> Warnings);
        bool ValidateePATransport(RelVisitMedication rvm, Guid currentUserGuid,
            out List<string> Warnings);

        // Yeah, I know, but our transaction framework don't support client-tuples - it has to be concrete here.
        void GetPharmacyBasedIds(Guid pharmacyId, ref Guid masterPharmacyId,
            ref Guid pharmacyClearinghouseId, ObjectContext oc);
    }
}
