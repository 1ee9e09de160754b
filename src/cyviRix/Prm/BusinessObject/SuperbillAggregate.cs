/*
 * Maps one data row holding a superbill's claim state to typed properties and supplies a factory
 * for the type. Each property reads and writes its value through the inherited Get and Set, and
 * the Entity attribute names SuperbillUid as the key that identifies the row.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Running totals and claim state of a superbill; one row per superbill.
    /// </summary>
    [Entity(PrimaryKey = "SuperbillUid")]
    public partial class SuperbillAggregate : EntityObject
    {
        public SuperbillAggregate(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid SuperbillUid { get => Get<Guid>(); set => Set(value); }
        public Guid ClaimingProviderUid { get => Get<Guid>(); set => Set(value); }
        public DateTime? FirstFiledDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? LastFiledDate { get => Get<DateTime?>(); set => Set(value); }
        public int CurrentLiabilityOwner { get => Get<int>(); set => Set(value); }
    }

    public class SuperbillAggregateFactory : ObjectFactory<SuperbillAggregate>
    {
        public SuperbillAggregateFactory(ObjectContext context) : base(context) { }
    }
}
