using System;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// A drug to screen: its FDB ids and, when it is on the patient's list, its SIG.
    /// </summary>
    public class DrugItem
    {
        public int FDB_MEDID { get; set; }
        public int FDB_MNID { get; set; }
        public string DrugName { get; set; }
        public Guid MedicationSIGUid { get; set; }
        public Guid RelPatientMedicationUid { get; set; }
    }
}
