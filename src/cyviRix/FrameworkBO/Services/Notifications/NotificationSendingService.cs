/*
 * Sends a patient notification as one email. SendNotification checks the request, then opens an
 * object context for its lookups. It resolves the patient, picks recipient and sender through
 * ValidEmail, and hands the message to the email service the factory returns for that context.
 * Each failure comes back as a CommandResult failure rather than an exception; an exception thrown
 * by the send is logged first. The validator instance is shared by all calls on the service.
 */
using System;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Services.Notifications.Interfaces;
using cyviRix.FrameworkBO.Services.Notifications.Models;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Services.Notifications
{
    /// <summary>
    /// Sends a patient notification by email: to the patient's first valid address (Email1, then
    /// Email2), from the practice's From address, through the practice's email sender.
    /// </summary>
    public class NotificationSendingService : INotificationSendingService
    {
        private readonly IDBContext _dbContext;
        private readonly IEmailSvcFactory _emailSvcFactory;
        /// <summary>
        /// One validator per service instance, reused for every address checked.
        /// </summary>
        private readonly EmailAddressValidator _emailAddressValidator = new EmailAddressValidator();

        public NotificationSendingService(IDBContext dbContext, IEmailSvcFactory emailSvcFactory)
        {
            _dbContext = dbContext;
            _emailSvcFactory = emailSvcFactory;
        }

        /// <summary>
        /// Fails, sending nothing, when the recipient is not a known patient, email is not allowed
        /// by the request, the patient has no valid address, the practice has no From address, or
        /// the email sender does not take the email.
        /// </summary>
        public CommandResult<NotificationStatus> SendNotification(NotificationRequest request)
        {
            PrmEntityIdentifier recipient = request.Details.NotificationRecipientIdentifier;
            // A missing recipient or one of any other type fails here, before any database work.
            if (recipient == null || recipient.Type != PrmEntityIdentifierType.PatientUid)
            {
                return CommandResult.Failure<NotificationStatus>("The notification has no patient to send to.");
            }
            // Checked before the context opens, so a request without email permission costs no
            // lookup.
            if (!request.Permissions.SendEmailIfConfigured)
            {
                return CommandResult.Failure<NotificationStatus>("The notification may not be sent by email, the only channel for patient notifications.");
            }

            // The using block disposes the context on each return inside it, success or failure.
            using (ObjectContext context = _dbContext.GetObjectContext("SendNotification", true))
            {
                Patient patient = new PatientFactory(context).FindObject(recipient.Uid);
                // A patient row without a linked Person counts as missing, since both addresses
                // are read from the Person.
                if (patient == null || patient.Person == null)
                {
                    return CommandResult.Failure<NotificationStatus>("Patient " + recipient.Uid + " was not found.");
                }

                string mailTo = ValidEmail(patient.Person.Email1) ?? ValidEmail(patient.Person.Email2);
                if (mailTo == null)
                {
                    return CommandResult.Failure<NotificationStatus>("The patient has no valid email address.");
                }

                // The null-conditional covers a missing parameter row, and ValidEmail turns a null
                // StringValue into null, so both end in the failure below.
                string mailFrom = ValidEmail(new ListProductParameterFactory(context).FindObject(SystemGuid.ProductParameter_Practice_From_Email)?.StringValue);
                if (mailFrom == null)
                {
                    return CommandResult.Failure<NotificationStatus>("The practice has no valid From email address.");
                }

                bool sent;
                try
                {
                    // Subject and HtmlContent go out exactly as the request holds them; neither is
                    // checked here.
                    sent = _emailSvcFactory.GetEmailSvc(context).SendEmail(context, mailFrom, mailTo, request.Content.Subject, request.Content.HtmlContent, true);
                }
                catch (Exception exception)
                {
                    // The full exception goes to the log, but only its message reaches the result.
                    Logging.LogException(Logging.MyLogger, "Sending the notification email failed.", exception);
                    return CommandResult.Failure<NotificationStatus>("Sending the email failed: " + exception.Message);
                }

                if (!sent)
                {
                    return CommandResult.Failure<NotificationStatus>("The email provider did not accept the email.");
                }
                // The result reports the trimmed address actually used.
                return CommandResult.Success(new NotificationStatus { EmailSent = true, EmailAddress = mailTo });
            }
        }

        private string ValidEmail(string address)
        {
            string trimmed = address?.Trim();
            // Null, blank and rejected addresses all give null; the validator only sees trimmed,
            // non-empty text.
            return !string.IsNullOrEmpty(trimmed) && _emailAddressValidator.IsValid(trimmed) ? trimmed : null;
        }
    }
}
