using AppService.Frameworks.Validation;
using cyviRix.FrameworkBO.Services.Notifications.Models;

namespace cyviRix.FrameworkBO.Services.Notifications.Interfaces
{
    /// <summary>
    /// Sends a notification to its recipient on the channels the request allows.
    /// </summary>
    public interface INotificationSendingService
    {
        CommandResult<NotificationStatus> SendNotification(NotificationRequest request);
    }
}
