/*
 * Filter and sort input for an appointment queue: calendar, status and room id lists, an optional
 * date range, a sort key string and direction. The lists start null and IsSortAscending defaults
 * to false.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.AppointmentQueue
{
    public class AppointmentQueueRequestDto
    {
        public List<Guid> CalendarIds { get; set; }
        public List<Guid> AppointmentStatusIds { get; set; }
        public List<Guid> RoomIds { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool IsSortAscending { get; set; }
        public string SortType { get; set; }
    }
}
