using System;
using System.Threading;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Replication;
using cyviRix.Prm.BusinessObject;
using log4net;
using Neo.Core;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// Base of the replication service tasks of a cache server: the task's state, the event that
    /// starts its work at once, and its cache machine. Cancel ends the task: it sets the state to
    /// terminate and wakes a task that is waiting.
    /// </summary>
    public abstract class ReplicationServiceTask : IServiceTask
    {
        protected ReplicationServiceTaskState _state = ReplicationServiceTaskState.run;
        protected ManualResetEvent _runNowEvent = new ManualResetEvent(false);
        private bool _cancel;
        private Guid _cacheMachineUid = Guid.Empty;
        private ILog _logger;

        protected ReplicationServiceTask()
        {
        }

        public virtual string StatusMessage
        {
            get { return _state == ReplicationServiceTaskState.terminate ? "Stopped" : "Running"; }
        }

        public virtual int StatusPercentComplete
        {
            get { return 0; }
        }

        public bool Cancel
        {
            get { return _cancel; }
            set
            {
                _cancel = value;
                if (value)
                {
                    _state = ReplicationServiceTaskState.terminate;
                    _runNowEvent.Set();
                }
            }
        }

        public abstract object Start(object[] parameters, IContext[] contexts);

        /// <summary>The cache machine of the cache database, looked up once it is known (see <see cref="CacheMachineUid"/>).</summary>
        protected Guid GetCacheMachineUid(PRMServerPairContext servers)
        {
            if (_cacheMachineUid.Equals(Guid.Empty))
            {
                _cacheMachineUid = CacheMachineUid(servers, true);
            }
            return _cacheMachineUid;
        }

        protected ILog Logger(PRMServerPairContext servers)
        {
            return _logger ?? (_logger = PRMReplicationUtil.GetLogger(servers));
        }

        /// <summary>True when the cache database's row of the machine enables the daily download and the machine is active.</summary>
        public static bool IsDownloadEnabled(PRMServerPairContext servers, Guid cacheMachineUid)
        {
            using (ObjectContext context = servers.CacheServer.PrmDatabase.GetObjectContext(typeof(ReplicationServiceTask).ToString(), true))
            {
                ListCacheMachine machine = new ListCacheMachineFactory(context).FindObject(cacheMachineUid);
                return machine != null && machine.EnableDownload && !machine.Inactive;
            }
        }

        /// <summary>
        /// The cache machine that the cache database was registered for ("Replication.IsCacheServer");
        /// when it has none and askMaster is set, the master's uid of this machine name (Guid.Empty
        /// when the master does not know it).
        /// </summary>
        public static Guid CacheMachineUid(PRMServerPairContext servers, bool askMaster)
        {
            using (ObjectContext context = servers.CacheServer.PrmDatabase.GetObjectContext(typeof(ReplicationServiceTask).ToString(), true))
            {
                ReplicationSettings setting = new ReplicationSettingsFactory(context)
                    .FindFirst("Name = {0} AND BoolValue = {1} AND GuidValue != null", "Replication.IsCacheServer", true);
                if (setting != null && !setting.GuidValue.Equals(Guid.Empty))
                {
                    return setting.GuidValue;
                }
            }
            if (!askMaster)
            {
                return Guid.Empty;
            }

            Guid cacheMachineUid = Guid.Empty;
            string cacheMachineXML = string.Empty;
            bool isDisposeAndCloseConection = false;
            WCFClientChannel<IReplicationUtilities> client = null;
            try
            {
                client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                {
                    service.GetCacheMachineXML(servers.MasterServer.PrmDatabase, Environment.MachineName, out cacheMachineUid, out cacheMachineXML);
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
            return cacheMachineUid;
        }
    }
}
