/*
 * Every member below, public or private, throws a NotSupportedException built by NotInSourceTree
 * from the member's own name, and does so as its only statement. No argument is read or checked.
 * Nothing in a passed ObjectContext, message, item or visit is changed, and nothing is saved or
 * sent. A caller reaching any of them always gets the exception, never a result, a status change
 * or an outbound transmission, and the two private refill selections behave the same way.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.Medication;
using AppService.Core.Repositories.Medication;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Util;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.MessageRxRefillData;
using Neo.Core;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
    /// <summary>
    /// The members of IPrescribeClientService (and the two refill selections that
    /// SelectRequestedRxRefill calls) whose parts of the class are not in the source tree: nothing
    /// in the tree calls them or says what they do, so they are not written. Each refuses with a
    /// NotSupportedException that names it; the refill responses do not use them.
    /// </summary>
    public partial class PrescribeClientService
    {
        /// <summary>
        /// The arguments, including the nullable refill quantity and start date, are never
        /// inspected: any values, null or not, lead to the same exception, and no
        /// SigwriterResultsDto is ever returned.
        /// </summary>
        public SigwriterResultsDto SigFromRxMedication(ObjectContext objectContext, bool rpmMatchGuaranteed, RelPatientMedication rpm,
            RxMedication rxMedication, ViewSearchDrugsAndSigs vsd, Provider provider, ListPharmacy pharmacy,
            PatienteRxEligibility pex, Guid relVisitMedicationUid, short? refillQuantity, DateTime? startDate)
        {
            // The helper only builds the exception, and the throw here is what ends the call.
            // Because a throw statement ends the body, the compiler needs no return value for this
            // non-void method.
            throw NotInSourceTree(nameof(SigFromRxMedication));
        }

        /// <summary>
        /// No TransmissionOutbound is created or queued, so a CancelRx that passes
        /// CanCancelRxMedication still goes nowhere through this member.
        /// </summary>
        public TransmissionOutbound SendCancelRx(RelPatientMedication rpm, Guid pharmacyUid, Guid providerUid, Guid supervisingProviderUid, Guid currentUserGuid, Guid serviceSiteUid)
        {
            throw NotInSourceTree(nameof(SendCancelRx));
        }

        /// <summary>
        /// The four InitializeChangeRx overloads, for change requests and prior authorization
        /// requests, with or without an item, all pass the same name. The exception message alone
        /// therefore does not tell which overload was called; the stack trace does.
        /// </summary>
        public void InitializeChangeRx(Message_Electronic_Rx_Change_Request msg, Guid patientUid)
        {
            throw NotInSourceTree(nameof(InitializeChangeRx));
        }

        public void InitializeChangeRx(Message_Electronic_Rx_Change_Request msg, ChangeRxItem changeRxItem, Guid patientUid)
        {
            throw NotInSourceTree(nameof(InitializeChangeRx));
        }

        public void InitializeChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg, Guid patientUid)
        {
            throw NotInSourceTree(nameof(InitializeChangeRx));
        }

        public void InitializeChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg, ChangeRxItem changeRxItem, Guid patientUid)
        {
            throw NotInSourceTree(nameof(InitializeChangeRx));
        }

        public SigwriterResultsDto SelectRequestedChangeRx(ObjectContext objectContext, ChangeRxItem changeRxItem, int? acceptChangeRequestIndex, Guid patientUid)
        {
            throw NotInSourceTree(nameof(SelectRequestedChangeRx));
        }

        /// <summary>
        /// No Visit is created or returned, and the serverContext, customerNumber and
        /// consentParameters go unused.
        /// </summary>
        public Visit CreateChangeRxMedications(Message_Electronic_Rx_Change_Request msg, Guid patientUid,
            Guid currentUserGuid, PRMServerContext serverContext, string customerNumber, ConsentParameters consentParameters)
        {
            throw NotInSourceTree(nameof(CreateChangeRxMedications));
        }

        public Visit CreateChangeRxMedications(Message_Electronic_Rx_Change_Request msg, ChangeRxItem changeRxItem,
            Visit visit, Guid patientUid, Guid currentUserGuid, PRMServerContext serverContext, string customerNumber,
            ConsentParameters consentParameters)
        {
            throw NotInSourceTree(nameof(CreateChangeRxMedications));
        }

        public void SendChangeRx(Message_Electronic_Rx_Change_Request msg, Guid patientUid, Guid currentUserGuid)
        {
            throw NotInSourceTree(nameof(SendChangeRx));
        }

        /// <summary>
        /// The item index and the isRxWorkflowProcess flag make no difference: every SendChangeRx
        /// overload throws before using them.
        /// </summary>
        public void SendChangeRx(Message_Electronic_Rx_Change_Request msg, ChangeRxItem changeRxItem,
            int changeRxItemIndex, bool isRxWorkflowProcess, Guid patientUid, Guid currentUserGuid)
        {
            throw NotInSourceTree(nameof(SendChangeRx));
        }

        public void SendChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg, Guid patientUid, Guid currentUserGuid)
        {
            throw NotInSourceTree(nameof(SendChangeRx));
        }

        public void SendChangeRx(Message_Electronic_Prior_Authorization_Info_Request msg, ChangeRxItem changeRxItem,
            int changeRxItemIndex, bool isRxWorkflowProcess, Guid patientUid, Guid currentUserGuid)
        {
            throw NotInSourceTree(nameof(SendChangeRx));
        }

        /// <summary>
        /// The optional reinitialize flag does not change the outcome: with true or false, the call
        /// throws.
        /// </summary>
        public void InitializeRxRefill(Message_Rx_Refill_Request msg, Guid patientUid, bool reinitialize = false)
        {
            throw NotInSourceTree(nameof(InitializeRxRefill));
        }

        public void InitializeRxRefill(Message_Rx_Refill_Request msg, RxRefillItem rxRefillItem, Guid patientUid, bool reinitialize = false)
        {
            throw NotInSourceTree(nameof(InitializeRxRefill));
        }

        public Visit CreateRxRefillMedications(Message_Rx_Refill_Request msg, Guid patientUid,
            Guid currentUserGuid, PRMServerContext serverContext, string customerNumber, ConsentParameters consentParameters)
        {
            throw NotInSourceTree(nameof(CreateRxRefillMedications));
        }

        public Visit CreateRxRefillMedications(Message_Rx_Refill_Request msg, RxRefillItem rxRefillItem,
            Visit visit, Guid patientUid, Guid currentUserGuid, PRMServerContext serverContext, string customerNumber,
            ConsentParameters consentParameters)
        {
            throw NotInSourceTree(nameof(CreateRxRefillMedications));
        }

        public void RemoveRxWorkflow(RelVisitMedication rvm, string loginName, Guid loginUid)
        {
            throw NotInSourceTree(nameof(RemoveRxWorkflow));
        }

        /// <summary>
        /// The out parameter rvmIdMapping is never assigned. C# accepts this because the body
        /// leaves by throwing, and callers see the exception, never a mapping.
        /// </summary>
        public List<RelVisitMedication> GetRxWorkflowVisitMedications(ObjectContext objectContext, List<Guid> relVisitMedicationIds,
            string clientId, Guid loginUid, string loginName, ConsentParameters consentParameters,
            PRMServerContext serverContext, out List<(Guid, Guid)> rvmIdMapping)
        {
            throw NotInSourceTree(nameof(GetRxWorkflowVisitMedications));
        }

        public Visit GetChangeRxFromHistoryOnlyVisit(ObjectContext oc, Guid patientId, Guid visitId,
            Guid serviceSiteId, Guid serviceSiteTypeId, Guid currentUserId)
        {
            throw NotInSourceTree(nameof(GetChangeRxFromHistoryOnlyVisit));
        }

        /// <summary>
        /// The caller receives the exception itself, not a CommandResult, so a caller that only
        /// inspects the returned result must also handle NotSupportedException.
        /// </summary>
        public CommandResult<StartChangeFromHistoryOnlyResponseDto> StartChangePrescriptionFromHistoryOnly(
            ObjectContext oc, Guid patientId, Guid visitId, Guid relPatientMedicationId, Guid currentUserId,
            ConsentParameters consentParameters)
        {
            throw NotInSourceTree(nameof(StartChangePrescriptionFromHistoryOnly));
        }

        public CommandResult<ChangePrescriptionFromHistoryOnlyResponseDto> ChangePrescriptionFromHistoryOnly(
            ObjectContext oc, Guid patientId, Guid visitId, Guid discontinueRpmId,
            Guid currentUserId, SigwriterResultsDto prescription, ConsentParameters consentParameters,
            PRMServerContext serverContext, string customerNumber, ICorepointClientUtil corepointClientUtil)
        {
            throw NotInSourceTree(nameof(ChangePrescriptionFromHistoryOnly));
        }

        /// <summary>
        /// Warnings is an out parameter left unassigned for the same reason as rvmIdMapping: the
        /// throw ends the method before any list is made.
        /// </summary>
        public TransmissionOutbound SendePATransport(RelVisitMedication rvm, Guid currentUserGuid, out List<string> Warnings)
        {
            throw NotInSourceTree(nameof(SendePATransport));
        }

        /// <summary>
        /// This check does not answer false; it never returns at all, and the exception is its only
        /// outcome.
        /// </summary>
        public bool ValidateePATransport(RelVisitMedication rvm, Guid currentUserGuid, out List<string> Warnings)
        {
            throw NotInSourceTree(nameof(ValidateePATransport));
        }

        /// <summary>
        /// Being private, it can be reached only from other members of PrescribeClientService. With
        /// any acceptChangeRequestIndex, null included, it throws just like the public members.
        /// </summary>
        private SigwriterResultsDto SelectRequestedRxRefillManual(ObjectContext objectContext, RxRefillItem rxRefillItem, int? acceptChangeRequestIndex, Guid patientUid)
        {
            throw NotInSourceTree(nameof(SelectRequestedRxRefillManual));
        }

        private SigwriterResultsDto SelectRequestedRxRefillElectronic(ObjectContext objectContext, RxRefillItem rxRefillItem, int? acceptChangeRequestIndex, Guid patientUid)
        {
            throw NotInSourceTree(nameof(SelectRequestedRxRefillElectronic));
        }

        /// <summary>
        /// The helper returns the exception rather than throwing it, so each call site can write
        /// throw itself. That way the stack trace begins at the member that was called, not in this
        /// helper, and each member compiles without a return statement.
        /// </summary>
        private static NotSupportedException NotInSourceTree(string member)
        {
            // For SendChangeRx, the message begins PrescribeClientService.SendChangeRx and is
            // followed by the fixed text. Because nameof is used, renaming a member keeps its
            // message in step.
            return new NotSupportedException("PrescribeClientService." + member + " is not in this build: its part of the class is not in the source tree.");
        }
    }
}
