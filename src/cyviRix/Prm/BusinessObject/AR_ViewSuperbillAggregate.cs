/*
 * Holds one row of a per-superbill money summary: decimal totals for liability, distribution and
 * adjustment, the adjustment also split into assigned and unassigned parts, and the liability
 * balance. Every property reads and writes through the base entity's Get and Set. The Entity
 * attribute names SuperbillUid as the primary key, and the factory is built over an ObjectContext
 * passed to its base.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "SuperbillUid")]
    public partial class AR_ViewSuperbillAggregate : EntityObject
    {
        public AR_ViewSuperbillAggregate(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid SuperbillUid { get => Get<Guid>(); set => Set(value); }
        public decimal Liability { get => Get<decimal>(); set => Set(value); }
        public decimal Distribution { get => Get<decimal>(); set => Set(value); }
        public decimal Adjustment { get => Get<decimal>(); set => Set(value); }
        public decimal AssignedAdjustment { get => Get<decimal>(); set => Set(value); }
        public decimal UnAssignedAdjustment { get => Get<decimal>(); set => Set(value); }
        public decimal LiabilityBalance { get => Get<decimal>(); set => Set(value); }
    }

    public class AR_ViewSuperbillAggregateFactory : ObjectFactory<AR_ViewSuperbillAggregate>
    {
        public AR_ViewSuperbillAggregateFactory(ObjectContext context) : base(context) { }
    }
}
