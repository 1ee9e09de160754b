/*
 * Wraps one data row as a named entry keyed by ImmzRefusalUid, whose two columns go through the
 * EntityObject Get and Set helpers; the paired factory binds ObjectFactory to this type for lookup
 * and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ImmzRefusalUid")]
    public partial class ListImmzRefusal : EntityObject
    {
        public ListImmzRefusal(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ImmzRefusalUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListImmzRefusalFactory : ObjectFactory<ListImmzRefusal>
    {
        public ListImmzRefusalFactory(ObjectContext context) : base(context) { }
    }
}
