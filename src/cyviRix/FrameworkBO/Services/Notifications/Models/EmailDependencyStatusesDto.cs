namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// The state of what email notifications depend on.
    /// </summary>
    public class EmailDependencyStatusesDto
    {
    }
}
