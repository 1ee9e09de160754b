/*
 * Maps a medication row, keyed by medid as the Entity attribute declares, to its genericmedid
 * value. The paired factory is bound to an ObjectContext, the same kind of context each row is
 * built with.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "medid")]
    public partial class FDB_Dispensable : EntityObject
    {
        public FDB_Dispensable(DataRow row, ObjectContext context) : base(row, context) { }
        public int medid { get => Get<int>(); set => Set(value); }
        public int genericmedid { get => Get<int>(); set => Set(value); }
    }

    public class FDB_DispensableFactory : ObjectFactory<FDB_Dispensable>
    {
        public FDB_DispensableFactory(ObjectContext context) : base(context) { }
    }
}
