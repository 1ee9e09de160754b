using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A patient of a cache machine that does not replicate everything, as the master tracks it:
    /// Action 0 normal, 1 added, 2 to purge; PurgeDate is when it stopped being needed there.
    /// </summary>
    public partial class ReplicationCacheMachinePatient : EntityObject
    {
        public ReplicationCacheMachinePatient(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ReplicationCacheMachinePatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid CacheMachineUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public short Action { get => Get<short>(); set => Set(value); }
        public short CurrentAction { get => Get<short>(); set => Set(value); }
        public DateTime? PurgeDate { get => Get<DateTime?>(); set => Set(value); }
    }

    public class ReplicationCacheMachinePatientFactory : ObjectFactory<ReplicationCacheMachinePatient>
    {
        public ReplicationCacheMachinePatientFactory(ObjectContext context) : base(context) { }
    }
}
