/*
 * Wraps one data row as a procedure keyed by ProcedureUid, with Code and ShortDescription strings
 * and an int FDB_MEDID column; the paired factory binds ObjectFactory to this type for lookup and
 * creation within an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ProcedureUid")]
    public partial class ListProcedure : EntityObject
    {
        public ListProcedure(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ProcedureUid { get => Get<Guid>(); set => Set(value); }
        public string Code { get => Get<string>(); set => Set(value); }
        public string ShortDescription { get => Get<string>(); set => Set(value); }
        public int FDB_MEDID { get => Get<int>(); set => Set(value); }
    }

    public class ListProcedureFactory : ObjectFactory<ListProcedure>
    {
        public ListProcedureFactory(ObjectContext context) : base(context) { }
    }
}
