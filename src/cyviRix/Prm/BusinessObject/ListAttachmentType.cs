/*
 * Maps one attachment type list entry, a name keyed by AttachmentTypeUid as the Entity attribute
 * declares. Its factory is bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "AttachmentTypeUid")]
    public partial class ListAttachmentType : EntityObject
    {
        public ListAttachmentType(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AttachmentTypeUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListAttachmentTypeFactory : ObjectFactory<ListAttachmentType>
    {
        public ListAttachmentTypeFactory(ObjectContext context) : base(context) { }
    }
}
