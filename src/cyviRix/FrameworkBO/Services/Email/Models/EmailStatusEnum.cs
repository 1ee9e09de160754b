/*
 * Lists the email event kinds as explicit integer values, with zero reserved as Undefined for an
 * event whose kind could not be parsed.
 */
namespace cyviRix.FrameworkBO.Services.Email.Models
{
    public enum EmailStatusEnum
    {
        Undefined = 0, // Edge case where we might not parse it
        Bounce = 1,
        Click = 2,
        Deferred = 3,
        Delivered = 4,
        Dropped = 5,
        Group_Resubscribe = 6,
        Group_Unsubscribe = 7,
        Open = 8,
        Processed = 9,
        Sent = 10,
        SpamReport = 11,
        Unsubscribe = 12,
        Resubscribe = 13
    }
}
