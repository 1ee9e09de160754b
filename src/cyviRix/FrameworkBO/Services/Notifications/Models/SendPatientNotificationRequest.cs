namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// A notification to send to a patient.
    /// </summary>
    public class SendPatientNotificationRequest
    {
    }
}
