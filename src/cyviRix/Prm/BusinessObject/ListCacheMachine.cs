using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "CacheMachineUid")]
    public partial class ListCacheMachine : EntityObject
    {
        public ListCacheMachine(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid CacheMachineUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>The machine name of the cache server.</summary>
        public string Name { get => Get<string>(); set => Set(value); }
        public ReplicationModes ReplicationMode { get => (ReplicationModes)Get<int>(); set => Set((int)value); }
        public bool ReplicateEverything { get => Get<bool>(); set => Set(value); }
        /// <summary>Seconds between two replication passes.</summary>
        public int TriggerReplicationSeconds { get => Get<int>(); set => Set(value); }
        /// <summary>Hours a patient stays on the cache after it is no longer assigned to it.</summary>
        public int PurgeObjectInterval { get => Get<int>(); set => Set(value); }
        /// <summary>True when the maintenance task downloads the master's export each day.</summary>
        public bool EnableDownload { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }

        /// <summary>Replication mode of a cache machine; Normal replicates both ways, the overrides force one direction.</summary>
        public enum ReplicationModes
        {
            Normal = 0,
            OverrideUpload = 1,
            OverrideDownload = 2
        }
    }

    public class ListCacheMachineFactory : ObjectFactory<ListCacheMachine>
    {
        public ListCacheMachineFactory(ObjectContext context) : base(context) { }
    }
}
