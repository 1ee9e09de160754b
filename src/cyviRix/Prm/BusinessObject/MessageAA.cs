/*
 * Entity wrapper over a DataRow holding the approval state of a message's attachments. It is keyed
 * by MessageUid, so each message has at most one such row. It links to an attachment group and a
 * voice attachment, and it records who last changed it and when.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The attachment approval part of a message, keyed by the message.
    /// </summary>
    [Entity(PrimaryKey = "MessageUid")]
    public partial class MessageAA : EntityObject
    {
        public MessageAA(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid VoiceAttachmentUid { get => Get<Guid>(); set => Set(value); }
        public Guid RelAttachmentGroupUid { get => Get<Guid>(); set => Set(value); }
        public bool Approved { get => Get<bool>(); set => Set(value); }
        public bool Rejected { get => Get<bool>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        /// <summary>
        /// The setter goes through SetRelated, which points RelAttachmentGroupUid at the given
        /// group.
        /// </summary>
        public RelAttachmentGroup RelAttachmentGroup { get => GetRelated<RelAttachmentGroup>("RelAttachmentGroupUid"); set => SetRelated("RelAttachmentGroupUid", value); }

        /// <summary>
        /// Records the approval decision and who made it.
        /// </summary>
        public void SetApproved(bool approved, Guid approvedByUid)
        {
            // Only Approved changes; Rejected keeps its stored value. LastModifiedDate takes the
            // local time from DateTime.Now.
            Approved = approved;
            LastModifiedByUid = approvedByUid;
            LastModifiedDate = DateTime.Now;
        }
    }

    public class MessageAAFactory : ObjectFactory<MessageAA>
    {
        public MessageAAFactory(ObjectContext context) : base(context) { }
    }
}
