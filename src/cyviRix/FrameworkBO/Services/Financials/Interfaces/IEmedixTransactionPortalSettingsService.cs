using cyviRix.FrameworkBO.Services.Financials.Models;
using cyviRix.FrameworkBO.TransactionPortal;
using System;

namespace cyviRix.FrameworkBO.Services.Financials.Interfaces
{
    public interface IEmedixTransactionPortalSettingsService
    {        
        /// <summary>
        /// Retrieves the settings for EMEDIX Transaction Portal
        /// </summary>
        /// <param name="emedixClaimClearinghouseUid">Will be used to determine which "PayerMap" data to retrieve (INDUSTRY or PRACTICE)</param>
        /// <returns></returns>
        EmedixTransactionPortalSettings GetSettings(Guid emedixClaimClearinghouseUid, SubmissionModeEnum? overrideSubmissionMode = null);

        /// <summary>
        /// Same lookup as the mode used by GetSettings when no override is passed.
        /// </summary>
        SubmissionModeEnum GetSubmissionMode(Guid emedixClaimClearinghouseUid);
    }
}
