namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// What became of a notification: whether the email went out, and to which address.
    /// </summary>
    public class NotificationStatus
    {
        public bool EmailSent { get; set; }

        public string EmailAddress { get; set; }
    }
}
