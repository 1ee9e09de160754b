/*
 * Groups attachments under a name, notes and an attachment type, with a last-modified date. Values
 * pass through Get and Set, and AttachmentType resolves the type from its key. The two list
 * properties fetch the RelAttachmentGroup and Attachment objects related through
 * AttachmentGroupUid, and each read calls GetRelatedList again.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class AttachmentGroup : EntityObject
    {
        public AttachmentGroup(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AttachmentGroupUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public Guid AttachmentTypeUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public ListAttachmentType AttachmentType => GetRelated<ListAttachmentType>("AttachmentTypeUid");
        public IEntityObjectList<RelAttachmentGroup> RelAttachmentGroupAttachmentGroup => GetRelatedList<RelAttachmentGroup>("AttachmentGroupUid");
        public IEntityObjectList<Attachment> AttachmentAttachmentGroup => GetRelatedList<Attachment>("AttachmentGroupUid");
    }

    public class AttachmentGroupFactory : ObjectFactory<AttachmentGroup>
    {
        public AttachmentGroupFactory(ObjectContext context) : base(context) { }
    }
}
