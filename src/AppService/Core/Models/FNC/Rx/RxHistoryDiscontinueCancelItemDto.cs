/*
 * Describes one patient medication offered for discontinue or cancel. It holds the drug name and
 * description, an allergy flag, start and stop dates, and the chosen discontinue reason and
 * comment. Each action has its own Can flag and its own list of error strings, so the two are
 * checked independently. CancelMedicationIsSelectedByDefault is a separate flag. Provider,
 * supervising provider, site and pharmacy ids are nullable. StartDate and StopDate are not
 * nullable, so unset dates read as DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.Common;

namespace AppService.Core.Models.FNC.Rx
{
    public class RxHistoryDiscontinueCancelItemDto
    {
        public Guid RelPatientMedicationId { get; set; }
        public string DrugName { get; set; }
        public string Description { get; set; }
        public bool IsDrugOnPatientAllergyList { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StopDate { get; set; }
        public bool IsFutureStartDate { get; set; }
        public Guid DiscontinueReasonId { get; set; }
        public string DiscontinueReasonComment { get; set; }
        public bool CanDiscontinueMedication { get; set; }
        public List<string> DiscontinueMedicationErrors { get; set; }
        public bool CanCancelMedication { get; set; }
        public List<string> CancelMedicationErrors { get; set; }
        public bool CancelMedicationIsSelectedByDefault { get; set; }
        public Guid? ProviderId { get; set; }
        public Guid? SupervisingProviderId { get; set; }
        public Guid? ServiceSiteId { get; set; }
        public Guid? PharmacyId { get; set; }
        public PharmacyDto Pharmacy { get; set; }
    }
}
