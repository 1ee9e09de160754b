/*
 * Pairs a list of queue detail rows with a MoreAppointmentsAvailable flag; Details starts null.
 */
using System.Collections.Generic;

namespace AppService.Core.Models.AppointmentQueue
{
    public class AppointmentQueueDetailListDto
    {
        public List<AppointmentQueueDetailDto> Details { get; set; }
        public bool MoreAppointmentsAvailable { get; set; }
    }
}
