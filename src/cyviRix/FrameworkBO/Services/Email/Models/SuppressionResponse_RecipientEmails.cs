namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// The addresses suppressed for an unsubscribe group.
    /// </summary>
    public class SuppressionResponse_RecipientEmails
    {
    }
}
