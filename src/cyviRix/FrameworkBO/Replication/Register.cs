using System;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Net;
using cyviRix.Framework.Replication;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// Logs a cache server in with its master and registers it.
    /// </summary>
    public static class Register
    {
        /// <summary>
        /// The master must know this machine (an active ListCacheMachine row of its name), else
        /// NotAuthenticatedException. The master's row of the machine is saved in the cache
        /// database, which is recorded as this machine's cache ("Replication.IsCacheServer"), and the
        /// master's replication rules are kept for its database. One attempt; callers retry.
        /// </summary>
        public static void HandleLoginAndRegister(PRMServerPairContext servers)
        {
            Guid cacheMachineUid = Guid.Empty;
            string cacheMachineXML = string.Empty;
            string rules = string.Empty;
            bool isDisposeAndCloseConection = false;
            WCFClientChannel<IReplicationUtilities> client = null;
            try
            {
                client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                {
                    service.GetCacheMachineXML(servers.MasterServer.PrmDatabase, Environment.MachineName, out cacheMachineUid, out cacheMachineXML);
                }, client);
                if (!cacheMachineUid.Equals(Guid.Empty))
                {
                    rules = WCFConnectionCache.Invoke<IReplicationUtilities, string>(service => service.LoadReplicationRuleXml(servers.MasterServer.PrmDatabase, Environment.MachineName), client);
                }
            }
            catch (Exception exception)
            {
                isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                throw;
            }
            finally
            {
                client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
            }

            if (cacheMachineUid.Equals(Guid.Empty))
            {
                throw new NotAuthenticatedException(string.Format("The master server at {0} does not know cache machine '{1}'.", servers.MasterServer.GetURI, Environment.MachineName));
            }

            ReplicationRuleConfig.SetReplicationConfig(servers.MasterServer.PrmDatabase, rules);
            using (var ru = new ReplicationUtilities())
            {
                ru.SaveCacheMachineXML(servers.CacheServer.PrmDatabase, Environment.MachineName, true, cacheMachineXML);
            }
        }
    }
}
