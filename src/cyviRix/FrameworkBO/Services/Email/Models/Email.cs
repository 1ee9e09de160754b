namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// An email to send.
    /// </summary>
    public class Email
    {
    }
}
