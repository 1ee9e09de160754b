namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// What the email provider answered to a send.
    /// </summary>
    public class EmailSendResponse
    {
    }
}
