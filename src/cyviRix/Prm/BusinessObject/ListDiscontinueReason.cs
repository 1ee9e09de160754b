/*
 * Maps one discontinue reason list entry, a name keyed by DiscontinueReasonUid as the Entity
 * attribute declares. Its factory is bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "DiscontinueReasonUid")]
    public partial class ListDiscontinueReason : EntityObject
    {
        public ListDiscontinueReason(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid DiscontinueReasonUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListDiscontinueReasonFactory : ObjectFactory<ListDiscontinueReason>
    {
        public ListDiscontinueReasonFactory(ObjectContext context) : base(context) { }
    }
}
