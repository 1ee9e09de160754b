/*
 * Maps one services-ordered charge ticket row to an entity that exposes only its key Guid, read
 * and written through the base class's Get and Set, and pairs it with a factory bound to an object
 * context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A services-ordered entry of a charge ticket category.
    /// </summary>
    public partial class RelChargeTicketSO : EntityObject
    {
        public RelChargeTicketSO(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelChargeTicketSOUid { get => Get<Guid>(); set => Set(value); }
    }

    public class RelChargeTicketSOFactory : ObjectFactory<RelChargeTicketSO>
    {
        public RelChargeTicketSOFactory(ObjectContext context) : base(context) { }
    }
}
