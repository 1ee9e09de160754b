using System;
using System.Linq;
using System.ServiceModel;
using cyviRix.Framework.Context;
using cyviRix.Framework.Util;
using cyviRix.Prm.BusinessObject;
using log4net;
using Neo.Core;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// Replication helpers of one cache server: its logger, how failures are logged and classed,
    /// and its cache machine as the cache database holds it.
    /// </summary>
    public class PRMReplicationUtil
    {
        private readonly PRMServerPairContext _servers;

        private PRMReplicationUtil(PRMServerPairContext servers)
        {
            _servers = servers;
        }

        public static PRMReplicationUtil Instance(PRMServerPairContext servers)
        {
            return new PRMReplicationUtil(servers);
        }

        /// <summary>The logger "cyviRix.Replication.&lt;cache database&gt;".</summary>
        public static ILog GetLogger(PRMServerPairContext servers)
        {
            string database = servers?.CacheServer?.PrmDatabase?.Database;
            return LogManager.GetLogger(typeof(PRMReplicationUtil).Assembly, string.IsNullOrEmpty(database) ? "cyviRix.Replication" : "cyviRix.Replication." + database);
        }

        /// <summary>
        /// True when the exception, or one it wraps, is of the type (or derives from it); a fault
        /// the master sent counts by the type of the exception the master threw.
        /// </summary>
        public static bool IsExceptionOfType(Exception exception, Type type)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (type.IsInstanceOfType(current))
                {
                    return true;
                }
                if (current is FaultException<ExceptionDetail> fault)
                {
                    for (ExceptionDetail detail = fault.Detail; detail != null; detail = detail.InnerException)
                    {
                        if (detail.Type == type.FullName || (type.AssemblyQualifiedName != null && detail.Type == type.AssemblyQualifiedName))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Logs a failure of a replication phase and keeps its message as the status. A failure
        /// that ends replication (see <see cref="ReplicationExceptionUtil.IsFatalException"/>) or a
        /// channel that faulted under it (ReplicationShutdownException) sets the state to terminate.
        /// </summary>
        public static void LogReplicationException(bool isUpload, Exception ex, ref string status, ref ReplicationSchedulerState state, ILog logger)
        {
            Logging.LogError(logger, (isUpload ? "Upload" : "Download") + " replication failed: " + ex.Message, ex);
            status = ex.Message;
            if (ReplicationExceptionUtil.IsFatalException(ex) || IsExceptionOfType(ex, typeof(ReplicationShutdownException)))
            {
                state = ReplicationSchedulerState.terminate;
            }
        }

        /// <summary>The uid of the active cache machine of that name; Guid.Empty when there is none.</summary>
        public Guid GetMachineUid(string machineName, ObjectContext context)
        {
            ListCacheMachine machine = new ListCacheMachineFactory(context).Find("Name = {0}", machineName)
                .FirstOrDefault(m => !m.Inactive);
            return machine == null ? Guid.Empty : machine.CacheMachineUid;
        }

        /// <summary>The cache machine as the database's ViewListCacheMachine shows it; null when it is not there.</summary>
        public ViewListCacheMachine GetCacheMachine(DBContext db, Guid cacheMachineUid)
        {
            using (ObjectContext context = db.GetObjectContext(GetType().ToString(), true))
            {
                return new ViewListCacheMachineFactory(context).FindObject(cacheMachineUid);
            }
        }

        /// <summary>
        /// When this cache server's first (global) replication completed: the cache database's
        /// "Replication.GlobalReplicationComplete" time; DateTime.MinValue before it.
        /// </summary>
        public DateTime FirstInstallDate
        {
            get
            {
                using (ObjectContext context = _servers.CacheServer.PrmDatabase.GetObjectContext(GetType().ToString(), true))
                {
                    ReplicationSettings setting = new ReplicationSettingsFactory(context)
                        .FindFirst("Name = {0} AND BoolValue = {1}", ReplicationClientRegistration.GlobalReplicationComplete, true);
                    return setting?.DateTimeValue ?? DateTime.MinValue;
                }
            }
        }
    }
}
