/*
 * Records who approved an attachment and when: the attachment key, the approving user's key and
 * the approval date, all through Get and Set. ApprovedByUserPRM resolves the user from its key.
 * Attachment reads the first of these records related through its AttachmentUid.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class AttachmentApproval : EntityObject
    {
        public AttachmentApproval(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AttachmentApprovalUid { get => Get<Guid>(); set => Set(value); }
        public Guid AttachmentUid { get => Get<Guid>(); set => Set(value); }
        public Guid ApprovedByUserPRMUid { get => Get<Guid>(); set => Set(value); }
        public DateTime ApprovedDate { get => Get<DateTime>(); set => Set(value); }
        public UserPRM ApprovedByUserPRM => GetRelated<UserPRM>("ApprovedByUserPRMUid");
    }

    public class AttachmentApprovalFactory : ObjectFactory<AttachmentApproval>
    {
        public AttachmentApprovalFactory(ObjectContext context) : base(context) { }
    }
}
