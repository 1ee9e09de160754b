using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Where the replication of one table of a cache machine stands: the change tracking versions
    /// received from the master and sent to it, the last sync and the purge date.
    /// </summary>
    public partial class ReplicationFilter : EntityObject
    {
        public ReplicationFilter(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ReplicationFilterUid { get => Get<Guid>(); set => Set(value); }
        public Guid CacheMachineUid { get => Get<Guid>(); set => Set(value); }
        public string TableName { get => Get<string>(); set => Set(value); }
        /// <summary>The master's version up to which this table's changes were downloaded.</summary>
        public long LastSyncReceivedAnchor { get => Get<long>(); set => Set(value); }
        /// <summary>The cache database's version up to which this table's changes were uploaded.</summary>
        public long LastSyncSentAnchor { get => Get<long>(); set => Set(value); }
        public long LastPurgeSyncReceivedAnchor { get => Get<long>(); set => Set(value); }
        public DateTime? LastSyncDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? PurgeDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? LastModifiedDate { get => Get<DateTime?>(); set => Set(value); }
    }

    public class ReplicationFilterFactory : ObjectFactory<ReplicationFilter>
    {
        public ReplicationFilterFactory(ObjectContext context) : base(context) { }
    }
}
