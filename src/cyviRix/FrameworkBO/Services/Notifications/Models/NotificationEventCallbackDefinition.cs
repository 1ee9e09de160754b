namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// Where the events of a sent email (delivery, bounce, unsubscribe) are reported back to.
    /// </summary>
    public class NotificationEventCallbackDefinition
    {
    }
}
