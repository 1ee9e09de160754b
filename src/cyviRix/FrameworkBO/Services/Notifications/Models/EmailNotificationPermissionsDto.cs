namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// Which email notifications the practice allows.
    /// </summary>
    public class EmailNotificationPermissionsDto
    {
    }
}
