using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// What a drug screen checks: the new drug (or else every drug of DrugList) against the
    /// allergies and/or the medical conditions (ICD-10 codes) given.
    /// </summary>
    public class DrugScreeningParameters
    {
        public bool ScreenAllergies { get; set; }
        public bool ScreenMedicalConditions { get; set; }
        public Guid? ProviderUid { get; set; }
        public Guid PatientUid { get; set; }
        public Guid VisitUid { get; set; }
        public DateTime VisitDate { get; set; }
        public DrugItem NewDrug { get; set; }
        public List<DrugItem> DrugList { get; set; } = new List<DrugItem>();
        public List<DrugAllergyItem> AllergyList { get; set; } = new List<DrugAllergyItem>();
        public List<string> MedicalConditions { get; set; } = new List<string>();
        public List<Guid> MedicationSigIds { get; set; } = new List<Guid>();
    }
}
