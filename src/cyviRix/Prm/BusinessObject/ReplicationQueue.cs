using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An item the master queues for a cache machine: a merge or delete of a record, a migration, or
    /// an override of the replication process state; Status says whether it was applied.
    /// </summary>
    public partial class ReplicationQueue : EntityObject
    {
        public ReplicationQueue(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ReplicationQueueUid { get => Get<Guid>(); set => Set(value); }
        public Guid CacheMachineUid { get => Get<Guid>(); set => Set(value); }
        public string TableName { get => Get<string>(); set => Set(value); }
        /// <summary>The record the item is about.</summary>
        public Guid ObjectUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>For a merge, the record that ObjectUid was merged into.</summary>
        public Guid? MasterObjectUid { get => Get<Guid?>(); set => Set(value); }
        /// <summary>Merge, Delete, Migration or OverrideProcessState.</summary>
        public string Action { get => Get<string>(); set => Set(value); }
        /// <summary>For an override, the ReplicationProcessState to run.</summary>
        public int? ProcessState { get => Get<int?>(); set => Set(value); }
        /// <summary>A ReplicationQueueStatus.</summary>
        public int Status { get => Get<int>(); set => Set(value); }
        public string ErrorMessage { get => Get<string>(); set => Set(value); }
        public DateTime? CreatedDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? ProcessStartDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? LastModifiedDate { get => Get<DateTime?>(); set => Set(value); }
    }

    public class ReplicationQueueFactory : ObjectFactory<ReplicationQueue>
    {
        public ReplicationQueueFactory(ObjectContext context) : base(context) { }
    }
}
