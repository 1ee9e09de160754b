/*
 * Sends notifications as new messages asynchronously; sendAsList chooses whether they go as a
 * list, and the task yields a bool.
 */
using Neo.Core;
using System.Collections.Generic;
using System.Threading.Tasks;
using FrameworkBO.Util.NotificationService;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IEmailService
    {
        Task<bool> SendNewMessageAsync(ObjectContext oc, IEnumerable<Notification> notificationDtoList, bool sendAsList);
    }
}
