namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// Whether, and how, the email provider blocks an address.
    /// </summary>
    public class EmailBlockStatus
    {
    }
}
