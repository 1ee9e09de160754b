/*
 * Request body that sets an appointment's status, with camelCase names plus the modifying user id
 * and modification time.
 */
using System;

namespace AppService.Core.Models.Appointments
{
    public class AppointmentStatusUpdateRequest
    {
        public Guid appointmentId { get; set; }
        public Guid appointmentStatusId { get; set; }
        public Guid lastModifiedByUid { get; set; }
        public DateTime lastModifiedDate { get; set; }
    }
}
