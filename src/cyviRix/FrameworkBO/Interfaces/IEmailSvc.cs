/*
 * Sends one email with sender, recipient, subject and body, as plain text or HTML.
 */
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IEmailSvc
    {
        bool SendEmail(ObjectContext oc, string mailFrom, string mailTo, string subject, string body, bool isBodyHtml);
    }
}
