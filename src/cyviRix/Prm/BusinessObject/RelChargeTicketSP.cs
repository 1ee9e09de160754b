/*
 * Maps one services-performed charge ticket row to an entity that exposes only its key Guid, read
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
    /// A services-performed entry of a charge ticket category.
    /// </summary>
    public partial class RelChargeTicketSP : EntityObject
    {
        public RelChargeTicketSP(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelChargeTicketSPUid { get => Get<Guid>(); set => Set(value); }
    }

    public class RelChargeTicketSPFactory : ObjectFactory<RelChargeTicketSP>
    {
        public RelChargeTicketSPFactory(ObjectContext context) : base(context) { }
    }
}
