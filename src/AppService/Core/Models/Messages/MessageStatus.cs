/*
 * Message status values: Open is 0 and Complete is 1.
 */
namespace AppService.Core.Models.Messages
{
    public enum MessageStatus
    {
        Open,
        Complete
    }
}
