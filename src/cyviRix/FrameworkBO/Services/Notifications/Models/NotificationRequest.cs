using System;

namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// A notification to send: who gets it and on whose behalf, the channels it may go out on, and
    /// its subject and HTML body. The three parts exist from construction, so they can be filled
    /// with nested initializers.
    /// </summary>
    public class NotificationRequest
    {
        public NotificationDetails Details { get; set; } = new NotificationDetails();

        public NotificationPermissions Permissions { get; set; } = new NotificationPermissions();

        public NotificationContent Content { get; set; } = new NotificationContent();

        public class NotificationDetails
        {
            public PrmEntityIdentifier NotificationRecipientIdentifier { get; set; }

            /// <summary>
            /// The staff user the notification is sent for; Guid.Empty for none.
            /// </summary>
            public Guid SendingPrmUserUid { get; set; }

            /// <summary>
            /// What to generate a document from for the notification; null when the content is given.
            /// </summary>
            public object DocumentGenerationDetails { get; set; }

            public NotificationSendGroup SendGroup { get; set; }
        }

        public class NotificationPermissions
        {
            public bool SendEmailIfConfigured { get; set; }

            public bool SendSmsIfConfigiured { get; set; }
        }

        public class NotificationContent
        {
            public string HtmlContent { get; set; }

            public string Subject { get; set; }
        }
    }
}
