namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// The configuration of the practice's email provider.
    /// </summary>
    public class EmailProviderConfiguration
    {
    }
}
