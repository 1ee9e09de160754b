using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// The alerts a drug screen found, most severe first.
    /// </summary>
    public class DrugScreeningResults
    {
        public const string AllergyScreening = "Allergy";
        public const string MedicalConditionScreening = "MedicalCondition";

        public List<Alert> Alerts { get; set; } = new List<Alert>();

        /// <summary>
        /// One drug's problem with one allergy or condition. Severity 1 is the most severe.
        /// </summary>
        public class Alert
        {
            public string ScreeningType { get; set; }
            public int FDB_MEDID { get; set; }
            public string DrugName { get; set; }
            public Guid MedicationSIGUid { get; set; }
            public int Severity { get; set; }
            public string Reason { get; set; }
            public string Description { get; set; }
        }
    }
}
