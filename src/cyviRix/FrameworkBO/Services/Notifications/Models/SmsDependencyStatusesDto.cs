namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// The state of what SMS notifications depend on.
    /// </summary>
    public class SmsDependencyStatusesDto
    {
    }
}
