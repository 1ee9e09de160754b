using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// The two servers of replication, handed to the replication service tasks: the cache server
    /// the task runs on (its database) and the master server it replicates with (the master's
    /// database and the address of its replication service).
    /// </summary>
    public class PRMServerPairContext : IContext
    {
        public PRMServerPairContext(PRMServerContext cacheServer, PRMServerContext masterServer, bool replicationVersionCheck)
        {
            CacheServer = cacheServer;
            MasterServer = masterServer;
            ReplicationVersionCheck = replicationVersionCheck;
        }

        public PRMServerContext CacheServer { get; }

        public PRMServerContext MasterServer { get; }

        /// <summary>
        /// True when the cache server reports its assembly and database versions to the master,
        /// which refuses a cache whose versions differ from its own.
        /// </summary>
        public bool ReplicationVersionCheck { get; }
    }
}
