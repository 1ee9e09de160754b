using System;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace cyviRix.FrameworkBO.Services.Email
{
    /// <summary>
    /// Gives the practice's email sender: SendGrid, at the address and with the API key of the
    /// product parameters SendGridApiUrl and SendGridApiKey.
    /// </summary>
    public class EmailSvcFactory : IEmailSvcFactory
    {
        public const string ApiUrlParameterName = "SendGridApiUrl";
        public const string ApiKeyParameterName = "SendGridApiKey";

        /// <summary>
        /// Throws an InvalidOperationException when either parameter is missing or blank.
        /// </summary>
        public IEmailSvc GetEmailSvc(ObjectContext objectContext)
        {
            string apiUrl = ListProductParameter.GetParameterValue<string>(objectContext, ApiUrlParameterName);
            string apiKey = ListProductParameter.GetParameterValue<string>(objectContext, ApiKeyParameterName);
            if (string.IsNullOrWhiteSpace(apiUrl) || string.IsNullOrWhiteSpace(apiKey))
            {
                throw new InvalidOperationException("No email provider is configured (product parameters " + ApiUrlParameterName + " and " + ApiKeyParameterName + ").");
            }
            return new SendGridEmailSvc(apiUrl.Trim().TrimEnd('/'), apiKey.Trim());
        }

        /// <summary>
        /// Sends one email through the SendGrid mail send API.
        /// </summary>
        private sealed class SendGridEmailSvc : IEmailSvc
        {
            private readonly string _apiUrl;
            private readonly string _apiKey;

            public SendGridEmailSvc(string apiUrl, string apiKey)
            {
                _apiUrl = apiUrl;
                _apiKey = apiKey;
            }

            /// <summary>
            /// True when SendGrid accepts the email (a 2xx answer).
            /// </summary>
            public bool SendEmail(ObjectContext oc, string mailFrom, string mailTo, string subject, string body, bool isBodyHtml)
            {
                var client = new SendGridClient(_apiKey, _apiUrl);
                SendGridMessage message = MailHelper.CreateSingleEmail(
                    new EmailAddress(mailFrom), new EmailAddress(mailTo), subject,
                    isBodyHtml ? null : body, isBodyHtml ? body : null);
                SendGrid.Response response = client.SendEmailAsync(message).Result;
                int status = (int)response.StatusCode;
                return status >= 200 && status < 300;
            }
        }
    }
}
