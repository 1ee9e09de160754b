/*
 * Request body that sets an appointment's room, with camelCase names plus the modifying user id
 * and time.
 */
using System;

namespace AppService.Core.Models.Appointments
{
    public class AppointmentRoomUpdateRequest
    {
        public Guid appointmentId { get; set; }
        public Guid roomId { get; set; }
        public Guid lastModifiedByUid { get; set; }
        public DateTime lastModifiedDate { get; set; }
    }
}
