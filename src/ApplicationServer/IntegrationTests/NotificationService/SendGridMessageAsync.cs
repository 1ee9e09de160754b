/*
 * Holds a SendGrid message together with a bool flag named Async.
 */
using SendGrid.Helpers.Mail;

namespace ApplicationServer.IntegrationTests.NotificationService
{
    public class SendGridMessageAsync
    {
        public SendGridMessage SendGridMessage { get; set; }
        public bool Async { get; set; }
    }
}
