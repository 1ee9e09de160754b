using cyviRix.Framework.CustomAttributes;
using cyviRix.FrameworkBO.Services.Notifications.Models;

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
    public interface INotificationClientEndpoint
    {
        /// <summary>
        /// The dependency status and permission calls come in email and SMS pairs, so callers can
        /// check one channel without the other.
        /// </summary>
        EmailDependencyStatusesDto GetEmailDependencyStatus();

        SmsDependencyStatusesDto GetSmsDependencyStatus();

        EmailNotificationPermissionsDto GetEmailNotificationPermissions();

        SmsNotificationPermissionsDto GetSmsNotificationPermissions();

        /// <summary>
        /// Patient and responsible party sends each have their own request type;
        /// SendNotificationRequest takes the general NotificationRequest.
        /// </summary>
        NotificationStatus SendPatientNotification(SendPatientNotificationRequest request);

        NotificationStatus SendResponsiblePartyNotification(SendResponsiblePartyNotificationRequest request);

        /// <summary>
        /// Lets callers check whether email sending is on before building a notification.
        /// </summary>
        bool IsEmailSendingEnabled();

        NotificationStatus SendNotificationRequest(NotificationRequest request);
    }
}
