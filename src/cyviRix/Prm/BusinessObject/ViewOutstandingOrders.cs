using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An order or referral still waiting for a result; ForeignKeyIndex tells the kind (2 is a lab referral).
    /// </summary>
    public partial class ViewOutstandingOrders : EntityObject
    {
        public ViewOutstandingOrders(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ViewOutstandingOrdersUid { get => Get<Guid>(); set => Set(value); }
        public int ForeignKeyIndex { get => Get<int>(); set => Set(value); }
    }

    public class ViewOutstandingOrdersFactory : ObjectFactory<ViewOutstandingOrders>
    {
        public ViewOutstandingOrdersFactory(ObjectContext context) : base(context) { }
    }
}
