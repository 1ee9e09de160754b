/*
 * Maps one appointment status list entry, a name keyed by AppointmentStatusUid as the Entity
 * attribute declares. Its factory is bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "AppointmentStatusUid")]
    public partial class ListAppointmentStatus : EntityObject
    {
        public ListAppointmentStatus(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AppointmentStatusUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListAppointmentStatusFactory : ObjectFactory<ListAppointmentStatus>
    {
        public ListAppointmentStatusFactory(ObjectContext context) : base(context) { }
    }
}
