using cyviRix.FrameworkBO.Services.Email.Models;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Services.Email.Interfaces
{
    public interface ISendGridWebHookResponse
    {   
        /// <summary>
        /// Collects the problems found while reading the webhook; expected to be empty when IsValid
        /// is true.
        /// </summary>
        List<string> Errors { get; }
        bool IsValid { get; }
        /// <summary>
        /// The parsed event to act on; only meaningful when IsValid is true.
        /// </summary>
        EmailStatusChangeRequest StatusChangeRequest { get; }

        /// <summary>
        /// Edge case where we send this a WebHook that JSON.NET cannot parse
        /// for whatever reason; in these cases we log it as such, however we do 
        /// not want this sent to the notification listener since, likely, by
        /// virtue of us not having parsed it; we will not be able to proccess it anyway.
        /// </summary>
        bool HasBeenSentToNotificationListener { get; set; } 
    }
}
