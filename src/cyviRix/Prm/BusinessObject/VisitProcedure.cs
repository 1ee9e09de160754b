using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A procedure done or ordered in a visit.
    /// </summary>
    public partial class VisitProcedure : EntityObject
    {
        public VisitProcedure(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitProcedureUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProcedureUid { get => Get<Guid>(); set => Set(value); }

        public ListProcedure Procedure => GetRelated<ListProcedure>("ProcedureUid");
    }

    public class VisitProcedureFactory : ObjectFactory<VisitProcedure>
    {
        public VisitProcedureFactory(ObjectContext context) : base(context) { }
    }
}
