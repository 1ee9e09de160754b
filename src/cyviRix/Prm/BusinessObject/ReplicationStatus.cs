using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The replication status of a cache machine, kept on the cache and on the master: the last
    /// status message, the connection problem if any, and when it logged on and ran each phase.
    /// </summary>
    [Entity(PrimaryKey = "CacheMachineUid")]
    public partial class ReplicationStatus : EntityObject
    {
        public ReplicationStatus(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid CacheMachineUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>A ReplicationStatusType.</summary>
        public int StatusType { get => Get<int>(); set => Set(value); }
        public string StatusMessage { get => Get<string>(); set => Set(value); }
        /// <summary>The last connection problem; empty while the master is reached.</summary>
        public string ConnectionStatus { get => Get<string>(); set => Set(value); }
        public DateTime? LastLogonAt { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? UploadStartDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? UploadCompleteDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DownloadStartDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DownloadCompleteDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? LastModifiedDate { get => Get<DateTime?>(); set => Set(value); }
    }

    public class ReplicationStatusFactory : ObjectFactory<ReplicationStatus>
    {
        public ReplicationStatusFactory(ObjectContext context) : base(context) { }
    }
}
