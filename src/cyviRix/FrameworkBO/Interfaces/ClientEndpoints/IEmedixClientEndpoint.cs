using cyviRix.Framework.CustomAttributes;
using cyviRix.FrameworkBO.Services.Financials.Models;
using System;
using System.Threading.Tasks;

namespace cyviRix.FrameworkBO.Interfaces.ClientEndpoints
{

    /// <summary>
    /// 
    /// It is sometimes preferrable to use a public interface over a public abstract class when constructing a contract for
    /// the clearinghouse adapter.  The main reason (at this time) is because WCF does not have the notion of an abstract
    /// base class and binding.  Once an interface is defined, the contract can then be bound to an implementation, such
    /// as the WcfClientEndpointBase:
    /// 
    ///     //Contract binding
    ///     myEndpoint = new WcfClientEndpointBase&lt;IClaimClearinghousAdapter&gt;(connectionString);
    ///     
    /// This prevents intellisense from being enabled on the WCF client proxy, but it allows the implementation of any 
    /// newly created contract.
    /// 
    /// </summary>   
    [WcfDependencyInjection]
    public interface IEmedixClientEndpoint
    {
        /// <summary>
        /// Checks the codes on one visit and returns the result as a string.
        /// </summary>
        string CallCodeValidation(Guid visitUid);

        /// <summary>
        /// Every call takes a claimClearinghouseUid, so settings and connections are chosen per
        /// clearinghouse. Each sync method has an async twin with the same request and response
        /// types.
        /// </summary>
        RequestDirectoryListResponse RequestDirectoryList(Guid claimClearinghouseUid, RequestDirectoryListRequest request);

        Task<RequestDirectoryListResponse> RequestDirectoryListAsync(Guid claimClearinghouseUid, RequestDirectoryListRequest request);

        RequestResponseResponse RequestResponses(Guid claimClearinghouseUid, RequestResponseRequest request);

        Task<RequestResponseResponse> RequestResponsesAsync(Guid claimClearinghouseUid, RequestResponseRequest request);

        IsConnectedResponse IsConnected(Guid claimClearinghouseUid);

        Task<IsConnectedResponse> IsConnectedAsync(Guid claimClearinghouseUid);

        SendFileResponse SendFile(Guid claimClearinghouseUid, SendFileRequest request);

        Task<SendFileResponse> SendFileAsync(Guid claimClearinghouseUid, SendFileRequest request);

        /// <summary>
        /// Replaces the stored portal settings with the given value, unlike the other calls, which
        /// look settings up by clearinghouse.
        /// </summary>
        void SetOverrideSetings(EmedixTransactionPortalSettings overrideValue);

        ArchiveFileResponse ArchiveFile(Guid claimClearinghouseUid, ArchiveFileRequest request);

        Task<ArchiveFileResponse> ArchiveFileAsync(Guid claimClearinghouseUid, ArchiveFileRequest request);

        /// <summary>
        /// Archives a received response, which is separate from ArchiveFile for submitted files.
        /// </summary>
        EmedixArchiveResponseResponse ArchiveResponse(Guid claimClearinghouseUid, EmedixArchiveResponseRequest request);

        Task<EmedixArchiveResponseResponse> ArchiveResponseAsync(Guid claimClearinghouseUid, EmedixArchiveResponseRequest request);

        RequestFileResponse RequestFile(Guid claimClearinghouseUid, RequestFileRequest request);

        /// <summary>
        /// Reads the portal settings for one clearinghouse; GetSubmissionMode gives the submission
        /// mode for the same Uid.
        /// </summary>
        EmedixTransactionPortalSettings GetSettings(Guid claimClearinghouseUid);

        SubmissionModeEnum GetSubmissionMode(Guid claimClearinghouseUid);

    }

}
