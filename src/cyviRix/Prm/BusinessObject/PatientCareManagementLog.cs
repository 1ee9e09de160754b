/*
 * Holds one logged span of care-management time for a patient and provider. It carries the date,
 * the minutes, the approval state, two program flags, a decision-complexity flag and a
 * last-modified stamp. PatientCareManagementLogFactory creates these objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Minutes of care management logged for a patient.
    /// </summary>
    public partial class PatientCareManagementLog : EntityObject
    {
        public PatientCareManagementLog(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientCareManagementLogUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LogDate { get => Get<DateTime>(); set => Set(value); }
        /// <summary>
        /// An int column. A total across several logs is summed outside this class; for example,
        /// entries of 20 and 25 give 45.
        /// </summary>
        public int LogMinutes { get => Get<int>(); set => Set(value); }
        public Guid LoggedFromMessageUid { get => Get<Guid>(); set => Set(value); }
        public bool IsApproved { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// IsCPO and IsCCM are separate booleans, so one entry can set both of them or neither.
        /// </summary>
        public bool IsCPO { get => Get<bool>(); set => Set(value); }
        public bool IsCCM { get => Get<bool>(); set => Set(value); }
        public bool MedicalDecisionComplexityHighOrMedium { get => Get<bool>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
    }

    public class PatientCareManagementLogFactory : ObjectFactory<PatientCareManagementLog>
    {
        public PatientCareManagementLogFactory(ObjectContext context) : base(context) { }
    }
}
