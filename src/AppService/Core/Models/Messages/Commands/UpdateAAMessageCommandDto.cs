/*
 * Command payload that updates an AA message. It carries approving provider, urgency, subtype,
 * auto-complete, due date, Open or Complete status, and strikeout with its reason. It also holds
 * notes, document name and attachments, linked order, relationship and referral ids, assignees and
 * CCM data. Approved and Rejected are separate booleans, so the type allows both or neither to be
 * true. The lists and CCMDto start null. ObservationOrderUid is a string, while the other ids are
 * Guids.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.Attachment;

namespace AppService.Core.Models.Messages.Commands
{
    public class UpdateAAMessageCommandDto
    {
        public Guid Id { get; set; }
        public Guid ApproveProviderUid { get; set; }
        public Guid UrgencyId { get; set; }
        public Guid MessageSubTypeId { get; set; }
        public bool AutoComplete { get; set; }
        public DateTime? DueDate { get; set; }
        public MessageStatus Status { get; set; }
        public bool Strikeout { get; set; }
        public string StrikeoutReason { get; set; }
        public string Reason { get; set; }
        public string Notes { get; set; }
        public string DocumentName { get; set; }
        public Guid? AttachmentTypeUid { get; set; }
        public List<AttachmentInfoDto> AttachmentInfos { get; set; }
        public string ObservationOrderUid { get; set; }
        public Guid PatientProviderRelationshipUid { get; set; }
        public Guid PatientReferralUid { get; set; }
        public bool Approved { get; set; }
        public bool Rejected { get; set; }
        public List<AssignedUserDto> AssignedUsers { get; set; }
        public CCMDto CCMDto { get; set; }
    }
}
