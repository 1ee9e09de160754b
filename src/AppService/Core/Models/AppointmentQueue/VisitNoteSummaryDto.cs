/*
 * Summary of one clinical note: its type name and type id, a completion flag, patient id and name,
 * visit id and date, and the appointment it belongs to.
 */
using System;

namespace AppService.Core.Models.AppointmentQueue
{
    public class VisitNoteSummaryDto
    {
        public Guid AppointmentId { get; set; }
        public string ClinicalNoteType { get; set; }
        public Guid ClinicalNoteTypeId { get; set; }
        public bool IsCompleted { get; set; }
        public Guid PatientId { get; set; }
        public string PatientName { get; set; }
        public Guid VisitId { get; set; }
        public DateTime VisitDate { get; set; }
    }
}
