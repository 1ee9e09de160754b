namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// A notification to send to a responsible party.
    /// </summary>
    public class SendResponsiblePartyNotificationRequest
    {
    }
}
