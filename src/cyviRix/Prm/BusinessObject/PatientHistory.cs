/*
 * Maps a patient history entry row with its group, active date and notes. It reaches the entry's
 * visit and its answer rows through keyed lookups, and PatientHistoryDetail rows refer back to the
 * entry by PatientHistoryUid. PatientHistoryFactory creates these objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A patient history entry of one history group; its answers are the details.
    /// </summary>
    public partial class PatientHistory : EntityObject
    {
        public PatientHistory(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientHistoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid HistoryGroupUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The group's name and display order are stored on the entry itself next to
        /// HistoryGroupUid, so they can be read without a separate lookup.
        /// </summary>
        public string HistoryGroupName { get => Get<string>(); set => Set(value); }
        public int HistoryGroupDisplayOrder { get => Get<int>(); set => Set(value); }
        public NeoDate ActiveDate { get => Get<NeoDate>(); set => Set(value); }
        public DateTime OriginCreateTime { get => Get<DateTime>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        public Visit Visit => GetRelated<Visit>("VisitUid");
        /// <summary>
        /// Finds the detail rows whose PatientHistoryUid column equals this entry's key.
        /// </summary>
        public IEntityObjectList<PatientHistoryDetail> PatientHistoryDetailPatientHistory => GetRelatedList<PatientHistoryDetail>("PatientHistoryUid");
    }

    public class PatientHistoryFactory : ObjectFactory<PatientHistory>
    {
        public PatientHistoryFactory(ObjectContext context) : base(context) { }
    }
}
