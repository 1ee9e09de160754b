/*
 * Wraps one data row as a named entry keyed by ImmzCompletionUid, reached through the EntityObject
 * Get and Set helpers; the paired factory binds ObjectFactory to this type for lookup and
 * creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ImmzCompletionUid")]
    public partial class ListImmzCompletion : EntityObject
    {
        public ListImmzCompletion(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ImmzCompletionUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListImmzCompletionFactory : ObjectFactory<ListImmzCompletion>
    {
        public ListImmzCompletionFactory(ObjectContext context) : base(context) { }
    }
}
