using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A medication on a patient's medication list.
    /// </summary>
    public partial class RelPatientMedication : EntityObject
    {
        private PatientMedicationData dataXML;

        public RelPatientMedication(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelPatientMedicationUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid MedicationSIGUid { get => Get<Guid>(); set => Set(value); }
        public Guid RelVisitMedicationUid { get => Get<Guid>(); set => Set(value); }
        public Guid EnteredFromVisitUid { get => Get<Guid>(); set => Set(value); }
        public NeoDate OverallStartDate { get => Get<NeoDate>(); set => Set(value); }
        public NeoDate OverallStopDate { get => Get<NeoDate>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        public Patient Patient => GetRelated<Patient>("PatientUid");
        public MedicationSIG MedicationSIG => GetRelated<MedicationSIG>("MedicationSIGUid");
        public RelVisitMedication RelVisitMedication => GetRelated<RelVisitMedication>("RelVisitMedicationUid");
        public Visit EnteredFromVisit => GetRelated<Visit>("EnteredFromVisitUid");

        public PatientMedicationData DataXML => dataXML ?? (dataXML = new PatientMedicationData(this, "DataXML"));

        /// <summary>
        /// The comment given when the medication was discontinued (its Notes); empty when it was
        /// not discontinued.
        /// </summary>
        public string DCReasonComment()
        {
            MedicationSIG sig = MedicationSIG;
            if (sig == null || sig.DiscontinueReasonUid == Guid.Empty)
            {
                return string.Empty;
            }
            return Notes ?? string.Empty;
        }

        /// <summary>
        /// True when the visit medication it came from was deleted.
        /// </summary>
        public bool IsDeletedDrug()
        {
            RelVisitMedication visitMedication = RelVisitMedication;
            return visitMedication != null && visitMedication.IsDelete;
        }

        /// <summary>
        /// Brings the list entry up to date after its SIG changed: the overall dates are taken
        /// from the SIG and the entry is stamped as modified now.
        /// </summary>
        public void UpdateCompleted()
        {
            MedicationSIG sig = MedicationSIG;
            if (sig != null)
            {
                OverallStartDate = sig.OverallStartDate.HasValue ? (NeoDate)sig.OverallStartDate.Value : NeoDate.Null;
                OverallStopDate = sig.OverallStopDate.HasValue ? (NeoDate)sig.OverallStopDate.Value : NeoDate.Null;
            }
            LastModifiedDate = DateTime.Now;
        }
    }

    public class RelPatientMedicationFactory : ObjectFactory<RelPatientMedication>
    {
        public RelPatientMedicationFactory(ObjectContext context) : base(context) { }
    }
}
