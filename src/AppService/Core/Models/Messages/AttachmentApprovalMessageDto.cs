/*
 * Declares an attachment approval message class that has no members.
 */
namespace AppService.Core.Models.Messages
{
    public class AttachmentApprovalMessageDto
    {
    }
}
