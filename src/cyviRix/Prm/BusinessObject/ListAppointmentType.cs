/*
 * Maps one appointment type list entry, a name keyed by AppointmentTypeUid as the Entity attribute
 * declares. Its factory is bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "AppointmentTypeUid")]
    public partial class ListAppointmentType : EntityObject
    {
        public ListAppointmentType(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AppointmentTypeUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListAppointmentTypeFactory : ObjectFactory<ListAppointmentType>
    {
        public ListAppointmentTypeFactory(ObjectContext context) : base(context) { }
    }
}
