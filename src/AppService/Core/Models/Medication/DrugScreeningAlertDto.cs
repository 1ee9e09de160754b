/*
 * One drug screening alert: screening type, drug name, the medication sig Guid it concerns, an
 * integer severity, reason and description.
 */
using System;

namespace AppService.Core.Models.Medication
{
    public class DrugScreeningAlertDto
    {
        public string ScreeningType { get; set; }
        public string DrugName { get; set; }
        public Guid MedicationSigId { get; set; }
        public int Severity { get; set; }
        public string Reason { get; set; }
        public string Description { get; set; }
    }
}
