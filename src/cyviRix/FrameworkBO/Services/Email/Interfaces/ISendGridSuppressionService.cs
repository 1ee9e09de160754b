using cyviRix.FrameworkBO.Services.Email.Models;
using cyviRix.FrameworkBO.Repositories.Models;

namespace cyviRix.FrameworkBO.Services.Email.Interfaces
{
    /// <summary>
    /// Serivce to interact with the suppression side of SendGrids
    /// web APIs
    /// </summary> 
    public interface ISendGridSuppressionService
    {
        /// <summary>
        /// Get the list of emails that are unsubscribed from emails sent
        /// globally from PRM
        /// </summary>
        /// <returns></returns>
        SuppressionResponse_RecipientEmailWithCreated_List GetListGlobal();

        /// <summary>
        /// Get the list of unsubscribes for specific email GROUPS that we have setup
        /// in SendGrid to create more control in the scope of an unsubscribe. 
        /// This will return the suppresion info array, only - per group - nevermind
        /// a listing of emails per Group, but should be used prior to calling for a list of
        /// emails per group.
        /// </summary>
        /// <returns></returns>
        SuppressionResponse_RecipientEmailWithGroupDetailsList GetListGroup();

        /// <summary>
        /// Get a list of email sthat have unsubscribed from a specific group email
        /// </summary>
        /// <param name="unsubscribeGroup"></param>
        /// <returns></returns>
        SuppressionResponse_RecipientEmails GetListGroupByGroup(EmailUnsubscribeGroupDto unsubscribeGroup);

        /// <summary>
        /// Given a single email address, retrieve whether or not it is globally
        /// unsubscribed from PRM
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <returns></returns>
        SuppressionResponse_RecipientEmail GetGlobal(string emailAddress);

        /// <summary>
        /// Create a suppression for a single email address for a specific group
        /// functionality.
        /// </summary>
        /// <param name="emailAddress"></param>
        SuppressionResponse_RecipientEmail Create(string emailAddress, EmailUnsubscribeGroupDto unsubscribeGroup);
        
        /// <summary>
        /// Remove a suppression for this email address.
        /// </summary> 
        SuppressionResponse_None Delete(string emailAddress, EmailUnsubscribeGroupDto unsubscribeGroup);
    }
}
