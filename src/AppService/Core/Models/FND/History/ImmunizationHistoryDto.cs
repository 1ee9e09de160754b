/*
 * One immunization history entry: vaccine and vaccine type ids with names, procedure id,
 * administered date, dose, units, lot number and expiration. It also carries refusal and
 * completion ids and free-text notes. Every id and date is nullable, while PatientRefused and
 * IsDelete are plain flags. VaccineCardItemDto groups these entries as its Doses.
 */
using System;

namespace AppService.Core.Models.FND.History
{
    public class ImmunizationHistoryDto
    {
        public Guid? ImmunizationHistoryId { get; set; }
        public Guid? VisitId { get; set; }
        public Guid? VaccineId { get; set; }
        public string VaccineName { get; set; }
        public Guid? TypeofVaccineId { get; set; }
        public string TypeofVaccineName { get; set; }
        public Guid? ProcedureId { get; set; }
        public DateTime? AdministeredDate { get; set; }
        public string VaccineDose { get; set; }
        public string VaccineUnits { get; set; }
        public string VaccineLotNo { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool PatientRefused { get; set; }
        public Guid? ImmzRefusalId { get; set; }
        public Guid? ImmzCompletionId { get; set; }
        public string Notes { get; set; }
        public bool IsDelete { get; set; }
    }
}
