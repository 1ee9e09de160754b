using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The registration of a database as a replication client (cache).
    /// </summary>
    public static class ReplicationClientRegistration
    {
        /// <summary>The ReplicationSettings row that marks the end of a cache machine's first full download.</summary>
        public const string GlobalReplicationComplete = "Replication.GlobalReplicationComplete";

        /// <summary>True once the database's first (global) replication has completed.</summary>
        public static bool IsGlobalReplicationDone(ObjectContext context)
        {
            return new ReplicationSettingsFactory(context)
                .FindFirst("Name = {0} AND BoolValue = {1}", GlobalReplicationComplete, true) != null;
        }
    }
}
