using cyviRix.Framework.CustomAttributes;
using cyviRix.FrameworkBO.Repositories.Models;
using cyviRix.FrameworkBO.Services.Email.Models;
using cyviRix.FrameworkBO.Services.Notifications.Models;
using System;
using System.Collections.Generic;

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
    public interface IEmailClientEndpoint
    {
        /// <summary>
        /// Used for testing only.  Sends a receipt directly back to email without any supporting information.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="notificationEventCallbackDefinition"></param>
        /// <returns></returns>
        EmailSendResponse SendTestEmailOnly(Email email, NotificationEventCallbackDefinition notificationEventCallbackDefinition);

        /// <summary>
        /// The filter is applied to email addresses; null or empty handling is left to the
        /// implementation.
        /// </summary>
        IEnumerable<EmailStatusDto> ReadEmailStatusList(string emailAddressFilter);

        /// <summary>
        /// The modifiedByUid is recorded as the user who made the status change.
        /// </summary>
        bool ProcessEmailStatusChangeRequest(EmailStatusChangeRequest emailStatusChangeRequest, Guid modifiedByUid);

        EmailTrackingAndResponseDetail ReadEmailTrackingAndResponseDetail(Guid emailTrackingUid);

        EmailTrackingDto ReadEmailTrackingLastRecord(string emailAddress);

        /// <summary>
        /// Get the email status of a specific email address, refreshing from remote
        /// provider if needed.
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <returns></returns>
        EmailBlockStatus GetEmailBlockStatusWithProviderRefresh(string emailAddress);

        /// <summary>
        /// Reports whether the remote email provider can be reached; callers can check this before
        /// a provider refresh or sync.
        /// </summary>
        bool GetIsProviderConnectionAvailable();

        EmailProviderConfiguration GetEmailProviderConfiguration();

        /// <summary>
        /// Keyed by email address, holding one block status per address from the chosen source.
        /// </summary>
        Dictionary<string, EmailBlockStatus> ReadBlockStatusAll(BlockStatusSourceEnum source);

        /// <summary>
        /// When providerBlocksOverride is given, it is used in place of block statuses read from
        /// the provider, so a sync can run from a known set.
        /// </summary>
        bool SyncSendGridProvider(Dictionary<string, EmailBlockStatus> providerBlocksOverride);

        /// <summary>
        /// The testMode flag is passed through with the partner Uid; Deactivate takes the same pair
        /// and must use matching values.
        /// </summary>
        bool Activate(Guid integrationPartnerUid, bool testMode);

        bool Deactivate(Guid integrationPartnerUid, bool testMode);

        /// <summary>
        /// One unsubscribe group per notification send group, so each group can be opted out of
        /// separately.
        /// </summary>
        Dictionary<NotificationSendGroup, EmailUnsubscribeGroupDto> UnsubscribeGroups();

        /// <summary>
        /// Reset the email provider's internal 'is blocked'
        /// </summary>
        /// <returns></returns>
        bool ResetIsBlocked();
    }
}
