/*
 * Holds the same kind of money summary as the superbill aggregate, but for one superbill
 * procedure: liability, distribution, adjustment and liability balance, with no split into
 * assigned and unassigned adjustment. The Entity attribute makes SuperbillProcedureUid the primary
 * key, and each property goes through the base entity's Get and Set.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "SuperbillProcedureUid")]
    public partial class AR_ViewSuperbillProcedureAggregate : EntityObject
    {
        public AR_ViewSuperbillProcedureAggregate(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid SuperbillProcedureUid { get => Get<Guid>(); set => Set(value); }
        public decimal Liability { get => Get<decimal>(); set => Set(value); }
        public decimal Distribution { get => Get<decimal>(); set => Set(value); }
        public decimal Adjustment { get => Get<decimal>(); set => Set(value); }
        public decimal LiabilityBalance { get => Get<decimal>(); set => Set(value); }
    }

    public class AR_ViewSuperbillProcedureAggregateFactory : ObjectFactory<AR_ViewSuperbillProcedureAggregate>
    {
        public AR_ViewSuperbillProcedureAggregateFactory(ObjectContext context) : base(context) { }
    }
}
