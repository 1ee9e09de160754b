namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// The email provider's answer to a suppression call that returns nothing.
    /// </summary>
    public class SuppressionResponse_None
    {
    }
}
