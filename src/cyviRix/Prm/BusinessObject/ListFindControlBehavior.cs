/*
 * Wraps one data row as an entity keyed by FindControlBehaviorUid, exposing only that key; the
 * paired factory binds ObjectFactory to this type for lookup and creation within an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "FindControlBehaviorUid")]
    public partial class ListFindControlBehavior : EntityObject
    {
        public ListFindControlBehavior(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FindControlBehaviorUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ListFindControlBehaviorFactory : ObjectFactory<ListFindControlBehavior>
    {
        public ListFindControlBehaviorFactory(ObjectContext context) : base(context) { }
    }
}
