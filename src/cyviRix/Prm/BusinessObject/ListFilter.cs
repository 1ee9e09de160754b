/*
 * Wraps one data row as a named filter keyed by FilterUid whose Criteria column is kept as plain
 * text and not parsed here; the paired factory binds ObjectFactory to this type for lookup and
 * creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "FilterUid")]
    public partial class ListFilter : EntityObject
    {
        public ListFilter(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FilterUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Criteria { get => Get<string>(); set => Set(value); }
    }

    public class ListFilterFactory : ObjectFactory<ListFilter>
    {
        public ListFilterFactory(ObjectContext context) : base(context) { }
    }
}
