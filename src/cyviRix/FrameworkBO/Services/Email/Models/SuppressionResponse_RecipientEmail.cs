namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// The email provider's suppression of one address.
    /// </summary>
    public class SuppressionResponse_RecipientEmail
    {
    }
}
