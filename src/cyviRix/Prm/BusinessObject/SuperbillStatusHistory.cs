using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// One change of a superbill's status: from which status to which, and when (read by the
    /// GetSuperbillPreviousStatus procedure).
    /// </summary>
    public partial class SuperbillStatusHistory : EntityObject
    {
        public SuperbillStatusHistory(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid SuperbillStatusHistoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid SuperbillUid { get => Get<Guid>(); set => Set(value); }
        public Guid FromSuperbillStatusUid { get => Get<Guid>(); set => Set(value); }
        public Guid ToSuperbillStatusUid { get => Get<Guid>(); set => Set(value); }
        public DateTime ChangedDate { get => Get<DateTime>(); set => Set(value); }
    }

    public class SuperbillStatusHistoryFactory : ObjectFactory<SuperbillStatusHistory>
    {
        public SuperbillStatusHistoryFactory(ObjectContext context) : base(context) { }
    }
}
