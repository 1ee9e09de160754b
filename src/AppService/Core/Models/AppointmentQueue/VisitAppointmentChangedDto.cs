/*
 * Carries the single Guid of an appointment whose visit data changed.
 */
using System;

namespace AppService.Core.Models.AppointmentQueue
{
    public class VisitAppointmentChangedDto
    {
        public Guid AppointmentId { get; set; }
    }
}
