/*
 * Declares the handling of clearinghouse Response objects. Each response is tied to a Superbill,
 * and report details and rows are built from it. The superbill status is then updated, and
 * responses can be consumed one at a time or all at once, and archived by id.
 */
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.TransactionPortal;
using cyviRix.FrameworkBO.Util;
using Neo.Core;
using System;

namespace cyviRix.FrameworkBO.Services.Financials.Interfaces
{
    public interface IEmedixRequestResponsesService
    {
        MessageClaimError AddMessageClaimError(Superbill sb, Response response, Exception ex);
        /// <summary>
        /// The response id is nullable, so the caller may pass an id that has no value.
        /// </summary>
        bool ArchiveResponse(long? responseId);
        Guid CalculateClaimReportStatus(string errorCode);
        void ConsumeAll();
        bool ConsumeResponse(Response response);
        bool CreateReportData(Response response, ObjectContext oc,
            Superbill sb);
        eReportDetails CreateReportDetails(Response response, ObjectContext oc);
        bool CreateReportRow(ObjectContext oc, eReportDetails erd, Superbill sb, ResponseDetail detail);
        bool CreateReportRows(Response response, eReportDetails erd, Superbill sb, ObjectContext oc);
        /// <summary>
        /// The payer name is returned through the out parameter, alongside the payer Guid that the
        /// method returns.
        /// </summary>
        Guid GetPayerUid(String sbID, ObjectContext oc, out String payerName);
        Superbill GetSuperbill(ObjectContext oc, Response response);
        bool IsInformationResponseReviewed();
        bool UpdateSuperbillStatus(Superbill sb, Response response);
        string Truncate(string original, int length);
        /// <summary>
        /// This overload sets the status from an explicit status Guid, where the other
        /// UpdateSuperbillStatus derives it from a Response.
        /// </summary>
        bool UpdateSuperbillStatus(Superbill sb, Guid sbStatusUid);
    }
}
