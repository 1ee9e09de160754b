using System;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Net;
using cyviRix.Framework.Replication;
using cyviRix.Framework.Util;
using log4net;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// Writes a cache machine's replication status (ReplicationStatus) in the cache database and,
    /// where said, on the master, so both show where the cache's replication stands.
    /// </summary>
    public static class ReplicationStatusInfo
    {
        /// <summary>
        /// Sets the status message and type; on the master too when updateMaster is set. An
        /// exception, when given, becomes the connection status; otherwise the connection status is
        /// cleared.
        /// </summary>
        public static void SetReplicationStatus(PRMServerPairContext servers, Guid cacheMachineUid, bool updateMaster, string statusMessage, Exception exception, ReplicationStatusType statusType, PRMReplicationUtil ru, ILog logger)
        {
            string connectionStatus = exception == null ? string.Empty : exception.Message;
            Write(servers, cacheMachineUid, updateMaster, statusType, statusMessage, connectionStatus, null, null, null, null, logger);
        }

        /// <summary>
        /// Sets the status in the cache database only, for when the master cannot be told: the
        /// message (or the exception's, when given) is also kept as the connection status.
        /// </summary>
        public static void SetLocalCacheServerReplicationStatus(PRMServerPairContext servers, Guid cacheMachineUid, string statusMessage, Exception exception, ReplicationStatusType statusType, PRMReplicationUtil ru, ILog logger)
        {
            string connectionStatus = exception == null ? statusMessage : exception.Message;
            Write(servers, cacheMachineUid, false, statusType, statusMessage, connectionStatus, null, null, null, null, logger);
        }

        /// <summary>The last connection problem the cache database holds for the machine; empty when none.</summary>
        public static string GetConnectionStatus(DBContext cacheDB, Guid cacheMachineUid)
        {
            using (var ru = new ReplicationUtilities())
            {
                return ru.GetConnectionStatus(cacheDB, cacheMachineUid);
            }
        }

        /// <summary>Marks the start of the upload or download phase, here and on the master.</summary>
        public static void SetProcessStartStatus(PRMServerPairContext servers, Guid cacheMachineUid, bool isUpload, string statusMessage, DateTime startDateTime, ReplicationStatusType statusType, PRMReplicationUtil ru, ILog logger)
        {
            Write(servers, cacheMachineUid, true, statusType, statusMessage, string.Empty, isUpload, startDateTime, null, null, logger);
        }

        /// <summary>Marks the end of the upload or download phase, here and on the master.</summary>
        public static void SetProcessCompleteStatus(PRMServerPairContext servers, Guid cacheMachineUid, bool isUpload, string statusMessage, DateTime completeDateTime, ReplicationStatusType statusType, PRMReplicationUtil ru, ILog logger)
        {
            Write(servers, cacheMachineUid, true, statusType, statusMessage, string.Empty, isUpload, null, completeDateTime, null, logger);
        }

        /// <summary>Records when the cache server last logged on to the master, here and on the master.</summary>
        public static void SetLogonAtStatus(PRMServerPairContext servers, Guid cacheMachineUid, DateTime logonAt, PRMReplicationUtil ru, ILog logger)
        {
            Write(servers, cacheMachineUid, true, null, null, string.Empty, null, null, null, logonAt, logger);
        }

        private static void Write(PRMServerPairContext servers, Guid cacheMachineUid, bool updateMaster, ReplicationStatusType? statusType, string statusMessage, string connectionStatus,
            bool? isUpload, DateTime? startDateTime, DateTime? completeDateTime, DateTime? logonAt, ILog logger)
        {
            if (cacheMachineUid.Equals(Guid.Empty))
            {
                Logging.LogMessage(logger, "Replication status of an unregistered cache machine: " + statusMessage);
                return;
            }
            using (var ru = new ReplicationUtilities())
            {
                ru.WriteReplicationStatus(servers.CacheServer.PrmDatabase, cacheMachineUid, statusType, statusMessage, connectionStatus, isUpload, startDateTime, completeDateTime, logonAt);
            }
            if (!updateMaster)
            {
                return;
            }
            bool isDisposeAndCloseConection = false;
            WCFClientChannel<IReplicationUtilities> client = null;
            try
            {
                client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                {
                    service.UpdateReplicationStatus(servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid,
                        statusType ?? ReplicationStatusType.Stopped, statusType.HasValue ? statusMessage : null, connectionStatus, isUpload, startDateTime, completeDateTime, logonAt);
                }, client);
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
        }
    }
}
