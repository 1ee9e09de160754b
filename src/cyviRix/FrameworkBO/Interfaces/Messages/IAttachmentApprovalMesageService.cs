using AppService.Core.Models.Messages;
using AppService.Core.Models.Messages.Commands;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.Messages
{
    /// <summary>
    /// Saves the inbox's changes to an attachment approval message: its fields, assignees,
    /// attachments, order or referral link, the approval or rejection and the care management time.
    /// </summary>
    public interface IAttachmentApprovalMesageService
    {
        CommandResult<AttachmentApprovalMessageDto> UpdateMessageAA(ObjectContext objectContext, UpdateAAMessageCommandDto commandDto, CurrentUserDto user);
    }
}
