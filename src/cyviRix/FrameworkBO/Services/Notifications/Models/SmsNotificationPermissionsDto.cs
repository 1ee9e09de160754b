namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// Which SMS notifications the practice allows.
    /// </summary>
    public class SmsNotificationPermissionsDto
    {
    }
}
