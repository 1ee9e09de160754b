namespace FrameworkBO.Util.NotificationService
{
    /// <summary>
    /// A message to notify a recipient of.
    /// </summary>
    public class Notification
    {
    }
}
