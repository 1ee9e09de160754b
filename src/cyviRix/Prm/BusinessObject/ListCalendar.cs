/*
 * Maps a calendar row keyed by CalendarUid with a name and a schedule type. Its factory is bound
 * to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A schedule that appointments are booked on; ScheduleType is an
    /// AppService.Core.Models.Appointments.ScheduleTypes value.
    /// </summary>
    [Entity(PrimaryKey = "CalendarUid")]
    public partial class ListCalendar : EntityObject
    {
        public ListCalendar(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid CalendarUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The schedule type is stored as a plain int, so any integer fits. Converting it to a
        /// schedule type value is left to the caller.
        /// </summary>
        public int ScheduleType { get => Get<int>(); set => Set(value); }
    }

    public class ListCalendarFactory : ObjectFactory<ListCalendar>
    {
        public ListCalendarFactory(ObjectContext context) : base(context) { }
    }
}
