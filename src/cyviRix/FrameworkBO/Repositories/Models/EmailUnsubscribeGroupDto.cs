namespace cyviRix.FrameworkBO.Repositories.Models
{
    /// <summary>
    /// An unsubscribe group of the email provider.
    /// </summary>
    public class EmailUnsubscribeGroupDto
    {
    }
}
