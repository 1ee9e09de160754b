/*
 * Declares the client for the transaction portal. Directory listing, response retrieval, file
 * send, file request, archiving and compliance calls each take a claim clearinghouse Guid and a
 * request model, and return a matching response type. Most of these calls come as a blocking and a
 * Task-returning pair. Settings and submission mode can also be read per clearinghouse.
 */
using cyviRix.FrameworkBO.Services.Financials.Models;
using cyviRix.FrameworkBO.TransactionPortal;
using System;
using System.Threading.Tasks;

namespace cyviRix.FrameworkBO.Services.Financials.Interfaces
{
    public interface IEmedixTransactionPortalService
    {        
        RequestDirectoryListResponse RequestDirectoryList(Guid emedixClaimClearinghouseUid, RequestDirectoryListRequest request);
        Task<RequestDirectoryListResponse> RequestDirectoryListAsync(Guid emedixClaimClearinghouseUid, RequestDirectoryListRequest request);

        RequestResponseResponse RequestResponses(Guid emedixClaimClearinghouseUid, RequestResponseRequest request);
        Task<RequestResponseResponse> RequestResponsesAsync(Guid emedixClaimClearinghouseUid, RequestResponseRequest request);

        EmedixArchiveResponseResponse ArchiveResponse(Guid emedixClaimClearinghouseUid, EmedixArchiveResponseRequest request);
        Task<EmedixArchiveResponseResponse> ArchiveResponseAsync(Guid emedixClaimClearinghouseUid, EmedixArchiveResponseRequest request);

        /// <summary>
        /// The connection check exists only in asynchronous form.
        /// </summary>
        Task<IsConnectedResponse> IsConnectedAsync(Guid emedixClaimClearinghouseUid);

        SendFileResponse SendFile(Guid emedixClaimClearinghouseUid, SendFileRequest request);
        Task<SendFileResponse> SendFileAsync(Guid emedixClaimClearinghouseUid, SendFileRequest request);
        /// <summary>
        /// Unlike the other members, this one takes no clearinghouse Guid, only a settings object.
        /// </summary>
        void SetOverrideSetings(EmedixTransactionPortalSettings overrideValue);

        ArchiveFileResponse ArchiveFile(Guid emedixClaimClearinghouseUid, ArchiveFileRequest request);
        Task<ArchiveFileResponse> ArchiveFileAsync(Guid emedixClaimClearinghouseUid, ArchiveFileRequest request);
        /// <summary>
        /// File requesting has only an asynchronous form, unlike the archive pair above it.
        /// </summary>
        Task<RequestFileResponse> RequestFileAsync(Guid emedixClaimClearinghouseUid, RequestFileRequest request);

        EmedixTransactionPortalSettings GetSettings(Guid emedixClaimClearinghouseUid);
        /// <summary>
        /// GetHttpsSettings is a separate lookup from GetSettings, keyed by the same clearinghouse
        /// Guid.
        /// </summary>
        EmedixTransactionPortalSettings GetHttpsSettings(Guid emedixClaimClearinghouseUid);

        SubmissionModeEnum GetSubmissionMode(Guid emedixClaimClearinghouseUid);

        /// <summary>
        /// Both compliance members take a RequestComplianceRequest and return a
        /// SendComplianceResponse, one wrapped in a Task.
        /// </summary>
        Task<SendComplianceResponse> SendComplianceAsync(Guid emedixClaimClearinghouseUid, RequestComplianceRequest request);
        SendComplianceResponse SendCompliance(Guid emedixClaimClearinghouseUid, RequestComplianceRequest request);    
    }
}
