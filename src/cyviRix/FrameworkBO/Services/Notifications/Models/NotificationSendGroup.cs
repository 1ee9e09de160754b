namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// The group a notification is sent under; recipients can unsubscribe from each group.
    /// </summary>
    public enum NotificationSendGroup
    {
        PatientMessage = 1
    }
}
