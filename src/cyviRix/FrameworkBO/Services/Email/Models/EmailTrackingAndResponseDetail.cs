namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// A tracked email with the provider's responses to it.
    /// </summary>
    public class EmailTrackingAndResponseDetail
    {
    }
}
