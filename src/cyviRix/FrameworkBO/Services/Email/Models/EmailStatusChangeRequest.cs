namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// A change of an email's status reported by the email provider.
    /// </summary>
    public class EmailStatusChangeRequest
    {
    }
}
