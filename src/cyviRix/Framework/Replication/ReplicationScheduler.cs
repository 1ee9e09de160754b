/*
 * Runs the replication loop for one cache machine against its master server as a long-running
 * service task. Start picks the server pair from its contexts, registers the instance in a static
 * table so ForceReplicationNow can wake it, retries login and registration, then blocks in Run. On
 * each pass Run logs in again, runs the upload, download and purge phases through
 * StartupReplication, and waits for the configured interval. The phase comes from ProcessState,
 * which prefers an override reported by the master over the status stored in the cache database;
 * each completed phase stores the next, so the cycle is upload, download, purge, upload. The
 * fields _state, _processState, _overrideProcessState, _replicationMode, _myUid and _ru are shared
 * across methods, and many remote or database calls sit in loops of up to five attempts where
 * ReplicationExceptionUtil.HandleRetry decides whether to try again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Net;
using cyviRix.Framework.Service;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;
using cyviRix.FrameworkBO.Replication;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Core.Util;
using log4net;

namespace cyviRix.Framework.Replication
{
    public class ReplicationScheduler : IServiceTask
    {
        /// <summary>
        /// Maps the lowercased cache database connect string to the scheduler running for it. Start
        /// writes the entry and ForceReplicationNow reads it; a second Start for the same database
        /// replaces the earlier entry. The Hashtable is wrapped with Synchronized because these
        /// calls can come from different threads.
        /// </summary>
        protected static Hashtable _schedulers = Hashtable.Synchronized(new Hashtable());
        protected ILog _replicationLogger;
        /// <summary>
        /// Shared terminate flag. It is set directly by the catch blocks here and also through the
        /// ref parameter passed by LogReplicationException. Once it holds terminate, every phase
        /// returns early and the next pass of Run stops the scheduler.
        /// </summary>
        private ReplicationSchedulerState _state;
        protected bool _attemptedRunScriptInResponseToVersionMismatch;
        /// <summary>
        /// Manual-reset event that lets a caller cut short the wait between passes. It stays set
        /// until Run resets it after the wait, so a Set that arrives while a pass is still working
        /// ends the following wait at once.
        /// </summary>
        protected ManualResetEvent _runNowEvent = new ManualResetEvent(false);
        protected PRMServerPairContext _servers;
        /// <summary>
        /// Read by Run only at the top of each pass. Setting it does not interrupt a pass or a wait
        /// that is already in progress.
        /// </summary>
        protected bool _cancel;
        /// <summary>
        /// Cached cache machine uid. Guid.Empty means it has not been looked up yet, and
        /// GetCacheMachineUid loads it lazily.
        /// </summary>
        private Guid _myUid = Guid.Empty;
        /// <summary>
        /// Created lazily in HandleLoginAndRegister. PurgePatient, ValidateSTSConfig,
        /// ProcessCriticalItem and ProcessMergeItem use it, so they depend on a login having run
        /// first.
        /// </summary>
        private PRMReplicationUtil _ru;
        private const string _replicationSchedulerTask = "Replication Scheduler task";
        /// <summary>
        /// Phase stored in the cache database and kept in memory. ProcessState falls back to it
        /// when no override is present.
        /// </summary>
        protected ReplicationProcessState? _processState;
        /// <summary>
        /// Override phase reported by the master through GetReplicationModeFromMasterServer. It
        /// takes precedence in ProcessState, and while it has a value UpdateProcessStatusFromDB
        /// does not persist anything.
        /// </summary>
        protected ReplicationProcessState? _overrideProcessState;
        /// <summary>
        /// Last replication mode seen from the master. It stays null until the first successful
        /// mode fetch, and a change in mode can reset _processState.
        /// </summary>
        protected ListCacheMachine.ReplicationModes? _replicationMode;
        /// <summary>
        /// Uid of the master's override queue entry. DeleteOverrideProcessStateQueue sends it
        /// before the phase work starts.
        /// </summary>
        protected Guid? _overrideProcessStateQueueUid;

        #region IServiceTask Members
        /// <summary>
        /// Fixed status values: the task reports itself as running and does not track any progress
        /// percentage.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return "Running";
            }
        }

        public int StatusPercentComplete
        {
            get
            {
                return 0;
            }
        }

        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        /// <summary>
        /// Force the replication scheduler running now.
        /// </summary>
        public static void ForceReplicationNow(DBContext cacheDB)
        {
            // The key is lowercased to match the key Start stores, so differences in letter case
            // within the connect string still find the scheduler. An ApplicationException is
            // thrown when no scheduler was started for this database.
            object obj = _schedulers[cacheDB.ConnectString.ToLower()];
            if (obj == null)
            {
                throw new ApplicationException("Failed to find cache client " + cacheDB.ConnectString + " in ForceReplicationNow");
            }

            ReplicationScheduler cs = obj as ReplicationScheduler;
            // If Run is already waiting, the next WaitOne returns true and the wait ends. If Run
            // is still working on a pass, the event stays set and the following wait ends on its
            // first check.
            cs._runNowEvent.Set();
        }

        public object Start(object[] parameters, IContext[] contexts)
        {
            // Only the first PRMServerPairContext found is used. Any other contexts are ignored
            // here, although the full array is still passed on to the maintenance task later.
            foreach (IContext context in contexts)
            {
                if (context is PRMServerPairContext)
                {
                    _servers = context as PRMServerPairContext;
                    break;
                }
            }
            if (_servers == null)
            {
                throw new ApplicationException("Replication Scheduler task was started without a server runtime context");
            }

            // The scheduler is registered before any login attempt, so ForceReplicationNow can
            // find it even while Start is still retrying.
            _schedulers[_servers.CacheServer.PrmDatabase.ConnectString.ToLower()] = this;

            int maxRetries = 5;

            // Up to five attempts at login, registration and the initial status write. If all five
            // attempts fail and HandleRetry allows each one, the loop simply ends and Run is still
            // entered.
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    this.HandleLoginAndRegister(_servers);
                    ReplicationStatusInfo.SetReplicationStatus(_servers, GetCacheMachineUid(_servers), true, "Replication started", null, ReplicationStatusType.Stopped, _ru, this.Logger);
                    break;
                }
                catch (Exception exception)
                {
                    string statusMessage = string.Empty;

                    // This call can fill statusMessage and can also set _state to terminate
                    // through its ref parameter.
                    LogReplicationException(false, exception, ref statusMessage);
                    // An unreachable endpoint is not retried. A shutting-down status is written
                    // instead, using the logged message when one was produced, and the exception
                    // is rethrown so Start fails without ever entering Run. The empty inner catch
                    // keeps a failed status write from hiding the original exception.
                    if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                    {
                        try
                        {
                            string retryMsg = "Replication is shutting down.";

                            if (!string.IsNullOrEmpty(statusMessage))
                            {
                                retryMsg = statusMessage;
                            }

                            ReplicationStatusInfo.SetLocalCacheServerReplicationStatus(_servers, GetCacheMachineUid(_servers), retryMsg, null, ReplicationStatusType.Stopped, _ru, this.Logger);
                        }
                        catch { }

                        throw;
                    }
                    else if (i < maxRetries - 1 && PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                    {
                    }
                    else if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
            }

            // Run blocks on the calling thread, so Start returns null only after Run ends, whether
            // through cancel, terminate or a rethrown exception.
            Run();

            return null;
        }

        public void Run()
        {
            while (!Cancel)
            {
                try
                {
                    // Login and registration run on every pass. An exception here skips the phases
                    // and the wait and goes straight to the catch below.
                    this.HandleLoginAndRegister(_servers);
                    // Terminate can be set by an earlier pass, for example when a phase hit
                    // EndpointNotFoundException, or by LogReplicationException. Reaching this
                    // branch cancels the maintenance tasks, writes a final stopped status and
                    // leaves the loop.
                    if (_state == ReplicationSchedulerState.terminate)
                    {
                        TerminateMaintenanceTask();
                        string errorMessage = ReplicationStatusInfo.GetConnectionStatus(_servers.CacheServer.PrmDatabase, GetCacheMachineUid(_servers));
                        string statusMessage = "Replication is shutting down.";
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            statusMessage = " The last error was: " + errorMessage;
                        }

                        Logging.LogError(Logger, statusMessage);
                        ReplicationStatusInfo.SetReplicationStatus(_servers, GetCacheMachineUid(_servers), true, statusMessage, null, ReplicationStatusType.Stopped, _ru, this.Logger);
                        break;
                    }

                    // The return value is ignored. Failures inside the phases are recorded in the
                    // replication status and the log instead.
                    StartupReplication();

                    // Interval in seconds. GetReplicationInterval falls back to cache database
                    // settings, or to 30, when the master cannot supply one.
                    int replicationSchedulingTimer = GetReplicationInterval(_servers, GetCacheMachineUid(_servers), Logger);

                    // The wait is split into one-second slices so a forced run is noticed quickly.
                    // For example, an interval of 30 gives up to 30 calls to WaitOne(1000), and a
                    // set event breaks out early. Cancel is not checked inside this loop, so it
                    // takes effect only after the wait ends.
                    for (int i = 0; i < replicationSchedulingTimer; i++)
                    {
                        if (_runNowEvent.WaitOne(1000, false))
                        {
                            break;
                        }
                    }

                    // Resetting here means one ForceReplicationNow call produces only one early
                    // pass.
                    _runNowEvent.Reset();
                }
                catch (Exception exception)
                {
                    Logging.LogError(Logger, "Exception in triggering replication", exception);
                    // Configuration errors, thread aborts and app-domain unloads are terminal. In
                    // those cases the state is marked terminate, the maintenance tasks are
                    // cancelled, and the exception is rethrown out of Run.
                    if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(ReplicationConfigurationException))
                        || PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.Threading.ThreadAbortException))
                        || PRMReplicationUtil.IsExceptionOfType(exception, typeof(AppDomainUnloadedException)))
                    {
                        _state = ReplicationSchedulerState.terminate;
                        TerminateMaintenanceTask();
                        throw;
                    }
                    else if (RetryableSqlExceptionMapper.IsRetryableException(exception) ||
                        !ReplicationExceptionUtil.IsFatalException(exception))
                    {
                    }
                    else
                    {
                        // Any other fatal exception ends Run. This path does not cancel the
                        // maintenance tasks.
                        throw;
                    }
                }
            }
        }

        #endregion IServiceTask Members

        /// <summary>
        /// Starts, restarts or reuses the background ReplicationMaintenanceTask. args[0] must be
        /// the cache machine Guid and contexts must contain a PRMServerPairContext; otherwise
        /// nothing happens. Every exception is logged and swallowed, so callers never see a failure
        /// from this method.
        /// </summary>
        public static void StartDownloadTask(IContext[] contexts, object[] args, ILog logger)
        {
            Guid cacheMachineUid = Guid.Empty;
            PRMServerPairContext servers = null;

            try
            {
                if (args != null && args.Count() > 0 && args[0] is Guid)
                {
                    cacheMachineUid = (Guid)args[0];

                    servers = contexts.OfType<IContext>().FirstOrDefault(s => s is PRMServerPairContext) as PRMServerPairContext;
                }

                // Nothing is started unless downloads are enabled for this cache machine.
                if (!cacheMachineUid.Equals(Guid.Empty) && servers != null && ReplicationServiceTask.IsDownloadEnabled(servers, cacheMachineUid))
                {
                    ServiceTaskManager taskManager = new ServiceTaskManager();

                    AsyncTask[] backgroundTasks = ServiceTaskManager.GetAsyncTask(typeof(ReplicationMaintenanceTask));

                    if (backgroundTasks != null && backgroundTasks.Count() > 0)
                    {
                        // Only tasks that hold a thrown exception are kept in this list and
                        // disposed. Healthy tasks are left running.
                        backgroundTasks = backgroundTasks.Where(s => s.ThrownException != null).ToArray();

                        if (backgroundTasks != null && backgroundTasks.Count() > 0)
                        {
                            for (int index = 0; index < backgroundTasks.Count(); index++)
                            {
                                AsyncTask oldTask = backgroundTasks.ElementAt(index);

                                if (oldTask != null)
                                {
                                    taskManager.Dispose(oldTask.ID);
                                }
                            }
                        }
                    }

                    // The task list is read again after the disposals. If a task still remains, it
                    // is reused rather than started a second time.
                    backgroundTasks = ServiceTaskManager.GetAsyncTask(typeof(ReplicationMaintenanceTask));
                    if (backgroundTasks != null && backgroundTasks.Count() > 0)
                    {
                        AsyncTask taskItem = backgroundTasks.FirstOrDefault();
                        if (taskItem != null)
                        {
                            // An existing task is restarted only when some argument is the string
                            // "StartDownload"; otherwise the method returns and leaves the task as
                            // it is. ConfigureMaintenanceTask passes only the uid, so calls coming
                            // from the scheduler never restart a running task.
                            if (args.Any(s =>
                                {
                                    bool retVal = false;

                                    if (s is string && s.Equals("StartDownload"))
                                    {
                                        retVal = true;
                                    }

                                    return retVal;
                                }))
                            {
                                taskManager.StartServerAsyncTask(taskItem.Instance, args, false, contexts, Environment.MachineName);
                            }

                            return;
                        }
                    }

                    // No maintenance task exists, so a new one is started by its
                    // assembly-qualified type name.
                    taskManager.StartServerAsyncTask("cyviRix.Framework.Replication.ReplicationMaintenanceTask, FrameworkBO", args, false, contexts);
                }
            }
            catch (Exception exception)
            {
                Logging.LogError(logger, "Error occurs in StartDownloadTask", exception);
            }
        }

        /// <summary>
        /// Runs the three phases in order, each guarded by ProcessState and each with up to five
        /// attempts. For example, if the stored state is download, the upload loop finds no match
        /// and breaks at once, then the download phase runs and stores purge, after which purge
        /// runs and stores upload. The method returns false if terminate was seen or any attempt
        /// failed, even when a later attempt succeeded.
        /// </summary>
        protected bool StartupReplication()
        {
            bool retVal = true;
            string errorMessage = string.Empty;
            string statusMessage = string.Empty;

            // When the master is not connected, only a login and a disconnected status are done,
            // and no phase runs.
            if (_servers.MasterServer.IsServerConnected)
            {
                // Refreshes the mode and state before the phases. The STS check and the
                // maintenance task setup then run on every connected pass, before the upload
                // phase.
                LoadProcessStatusFromDB(GetCacheMachineUid(_servers), Logger);
                ValidateSTSConfig();
                ConfigureMaintenanceTask();
                const int maxRetries = 5;

                bool isUpload = true;
                DateTime processStartupDateTime = DateTime.UtcNow.ToUniversalTime();
                Dictionary<string, long> processStartupSyncVersions = null;
                bool skipCreateConflictMessage = false;

                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        if (ReplicationSchedulerState.terminate == _state)
                        {
                            //in case of fatal failure or shutting down - seconds
                            return false;
                        }

                        // ProcessState returns the master's override when one is present, so an
                        // override can force or skip this phase.
                        if (ReplicationProcessState.upload == ProcessState)
                        {
                            //call login and register just in case it has not been done before proceed
                            //this could happen in cache client after restart
                            this.HandleLoginAndRegister(_servers);

                            ReplicationStatusInfo.SetProcessStartStatus(_servers, GetCacheMachineUid(_servers), isUpload, "Upload Started", DateTime.UtcNow, ReplicationStatusType.UploadStarted, _ru, this.Logger);
                            // The startup timestamp, sync anchors and conflict-message flag are
                            // read before the work. They are handed to ReplicationCacheTables so
                            // that every table in this phase shares the same values.
                            GetProcessStartUpInfo(isUpload, out skipCreateConflictMessage, out processStartupDateTime, out processStartupSyncVersions);
                            DeleteOverrideProcessStateQueue();
                            using (ReplicationCacheTables cacheMachineTables = new ReplicationCacheTables())
                            {
                                cacheMachineTables.ProcessStartDateTime = processStartupDateTime;
                                cacheMachineTables.ProcessSyncReceivedAnchors = processStartupSyncVersions;
                                cacheMachineTables.SkipCreateConflictMessage = skipCreateConflictMessage;
                                // SaveData is attached only while GetChanges runs. The finally
                                // block detaches it even on failure; removing a newly created
                                // delegate works because delegates compare equal when they share
                                // the same target and method.
                                cacheMachineTables.SyncTableEvent += new EventHandler<ReplicationSyncTableEventArgs>(cacheMachineTables.SaveData);

                                try
                                {
                                    cacheMachineTables.GetChanges(_servers, GetCacheMachineUid(_servers), isUpload, Logger);
                                }
                                finally
                                {
                                    cacheMachineTables.SyncTableEvent -= new EventHandler<ReplicationSyncTableEventArgs>(cacheMachineTables.SaveData);
                                }
                            }
                            // The state moves to download only after GetChanges succeeds. On
                            // failure it stays at upload, so the next attempt or pass repeats the
                            // upload.
                            UpdateProcessStatusFromDB(GetCacheMachineUid(_servers), ReplicationProcessState.download);
                            // For an upload this clears the startup info held in the cache
                            // database, so the next upload reads fresh values.
                            DeleteProcessStartUpInfo(_servers, GetCacheMachineUid(_servers), isUpload, Logger);
                            // statusMessage stays empty unless an earlier failed attempt in this
                            // call filled it. In that case the completed message carries that text
                            // instead of "OK".
                            ReplicationStatusInfo.SetProcessCompleteStatus(_servers, GetCacheMachineUid(_servers), isUpload, "Upload Completed - " + (string.IsNullOrEmpty(statusMessage) ? "OK" : statusMessage), DateTime.UtcNow, ReplicationStatusType.UploadCompleted, _ru, this.Logger);
                        }
                        break;
                    }
                    catch (Exception exception)
                    {
                        LogReplicationException(true, exception, ref statusMessage);
                        retVal = false;

                        if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                        {
                            _state = ReplicationSchedulerState.terminate;
                            try
                            {
                                string retryMsg = "Replication is shutting down.";
                                ReplicationStatusInfo.SetLocalCacheServerReplicationStatus(_servers, GetCacheMachineUid(_servers), retryMsg, null, ReplicationStatusType.Stopped, _ru, this.Logger);
                            }
                            catch { }

                            throw;
                        }
                        else if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(ReplicationOverrideProcessStartException)))
                        {
                            break;
                        }
                        else if (i < maxRetries - 1 && PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                        {
                        }
                        else if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                        {
                            throw;
                        }
                    }
                }

                // When UpdateProcessStatusFromDB has already set _processState, the database is
                // not read again (see the condition in LoadProcessStatusFromDB). The call still
                // refreshes the mode and override from the master.
                LoadProcessStatusFromDB(GetCacheMachineUid(_servers), Logger);
                isUpload = false;
                processStartupDateTime = DateTime.UtcNow.ToUniversalTime();
                processStartupSyncVersions = null;
                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        if (ReplicationSchedulerState.terminate == _state)
                        {
                            //in case of fatal failure or shutting down - seconds
                            return false;
                        }

                        if (ReplicationProcessState.download == ProcessState)
                        {
                            //call login and register just in case it has not been done before proceed
                            //this could happen in cache client after restart
                            this.HandleLoginAndRegister(_servers);

                            // Download first copies the master's cache machine configuration into
                            // the cache database. If the master returns no uid, a configuration
                            // exception is raised, which Run treats as terminal.
                            UpdateCacheMachine(_servers, GetCacheMachineUid(_servers), isUpload, Logger);
                            ReplicationStatusInfo.SetProcessStartStatus(_servers, GetCacheMachineUid(_servers), isUpload, "Download Started", DateTime.UtcNow, ReplicationStatusType.DownloadStarted, _ru, this.Logger);
                            // For a download, the startup timestamp and anchors come from the
                            // master rather than the cache database.
                            GetProcessStartUpInfo(isUpload, out skipCreateConflictMessage, out processStartupDateTime, out processStartupSyncVersions);
                            // Merge items from the master are applied before the download's own
                            // GetChanges runs.
                            ProcessMergeItem(GetCacheMachineUid(_servers), isUpload, skipCreateConflictMessage, processStartupDateTime, processStartupSyncVersions);
                            DeleteOverrideProcessStateQueue();
                            using (ReplicationCacheTables cacheMachineTables = new ReplicationCacheTables())
                            {
                                cacheMachineTables.ProcessStartDateTime = processStartupDateTime;
                                cacheMachineTables.ProcessSyncReceivedAnchors = processStartupSyncVersions;
                                cacheMachineTables.SkipCreateConflictMessage = skipCreateConflictMessage;
                                cacheMachineTables.SyncTableEvent += new EventHandler<ReplicationSyncTableEventArgs>(cacheMachineTables.SaveData);
                                try
                                {
                                    cacheMachineTables.GetChanges(_servers, GetCacheMachineUid(_servers), isUpload, Logger);
                                }
                                finally
                                {
                                    cacheMachineTables.SyncTableEvent -= new EventHandler<ReplicationSyncTableEventArgs>(cacheMachineTables.SaveData);
                                }
                            }
                            UpdateProcessStatusFromDB(GetCacheMachineUid(_servers), ReplicationProcessState.purge);
                            // For a download this clears the startup info on the master.
                            DeleteProcessStartUpInfo(_servers, GetCacheMachineUid(_servers), isUpload, Logger);
                            ReplicationStatusInfo.SetProcessCompleteStatus(_servers, GetCacheMachineUid(_servers), isUpload, "Download Completed - " + (string.IsNullOrEmpty(statusMessage) ? "OK" : statusMessage), DateTime.UtcNow, ReplicationStatusType.DownloadCompleted, _ru, this.Logger);
                        }
                        break;
                    }
                    catch (Exception exception)
                    {
                        LogReplicationException(false, exception, ref statusMessage);
                        retVal = false;
                        if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                        {
                            _state = ReplicationSchedulerState.terminate;
                            try
                            {
                                string retryMsg = "Replication is shutting down.";
                                ReplicationStatusInfo.SetLocalCacheServerReplicationStatus(_servers, GetCacheMachineUid(_servers), retryMsg, null, ReplicationStatusType.Stopped, _ru, this.Logger);
                            }
                            catch { }

                            throw;
                        }
                        else if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(ReplicationOverrideProcessStartException)))
                        {
                            break;
                        }
                        else if (i < maxRetries - 1 && PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                        {
                        }
                        else if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                        {
                            throw;
                        }
                    }
                }
                LoadProcessStatusFromDB(GetCacheMachineUid(_servers), Logger);

                processStartupSyncVersions = null;
                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        if (ReplicationSchedulerState.terminate == _state)
                        {
                            //in case of fatal failure or shutting down - seconds
                            return false;
                        }

                        if (ReplicationProcessState.purge == ProcessState)
                        {
                            DeleteOverrideProcessStateQueue();
                            // The master returns an XML list of patients for this machine, and
                            // PurgePatient hands it on to DoPurge. An empty string leads to no
                            // purge.
                            string patients = WCFConnectionCache.Invoke<IReplicationUtilities, string>(service => { return service.GetPatients(_servers.MasterServer.PrmDatabase, Environment.MachineName, _myUid); }, _servers.MasterServer.GetURI, null, null, null, true);
                            //most likely patients is empty string (unless there is failure)
                            PurgePatient(patients);
                            // A finished purge stores upload again, which closes the cycle for the
                            // next pass.
                            UpdateProcessStatusFromDB(GetCacheMachineUid(_servers), ReplicationProcessState.upload);
                        }
                        break;
                    }
                    catch (Exception exception)
                    {
                        LogReplicationException(false, exception, ref statusMessage);
                        retVal = false;
                        if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                        {
                            _state = ReplicationSchedulerState.terminate;
                            try
                            {
                                string retryMsg = "Replication is shutting down.";
                                ReplicationStatusInfo.SetLocalCacheServerReplicationStatus(_servers, GetCacheMachineUid(_servers), retryMsg, null, ReplicationStatusType.Stopped, _ru, this.Logger);
                            }
                            catch { }

                            // Unlike the upload and download phases, an override-start exception
                            // in this phase is not handled separately; it goes to HandleRetry.
                            throw;
                        }
                        else if (i < maxRetries - 1 && PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                        {
                        }
                        else if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                        {
                            throw;
                        }
                    }
                }
            }
            else
            {
                // In the disconnected branch, exceptions other than EndpointNotFoundException are
                // logged and swallowed, and the method returns false.
                try
                {
                    if (ReplicationSchedulerState.terminate == _state)
                    {
                        //in case of fatal failure or shutting down - seconds
                        return false;
                    }

                    //call login and register just in case it has not been done before proceed
                    //this could happen in cache client after restart
                    this.HandleLoginAndRegister(_servers);

                    ReplicationStatusInfo.SetReplicationStatus(_servers, GetCacheMachineUid(_servers), true, "Disconnected from the master server", null, ReplicationStatusType.Stopped, _ru, this.Logger);
                }
                catch (Exception exception)
                {
                    LogReplicationException(false, exception, ref statusMessage);
                    retVal = false;

                    if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                    {
                        _state = ReplicationSchedulerState.terminate;
                        try
                        {
                            string retryMsg = "Replication is shutting down.";
                            ReplicationStatusInfo.SetLocalCacheServerReplicationStatus(_servers, GetCacheMachineUid(_servers), retryMsg, null, ReplicationStatusType.Stopped, _ru, this.Logger);
                        }
                        catch { }

                        throw;
                    }
                }
            }

            return retVal;
        }

        protected void LogReplicationException(bool isUpload, Exception ex, ref string status)
        {
            // The ref to _state lets the shared logging helper mark the scheduler as terminated.
            PRMReplicationUtil.LogReplicationException(isUpload, ex, ref status, ref _state, Logger);
        }

        protected ILog Logger
        {
            get
            {
                // Built on first use from _servers, which Start assigns, and reused afterwards.
                if (_replicationLogger == null)
                {
                    _replicationLogger = PRMReplicationUtil.GetLogger(_servers);
                }
                return _replicationLogger;
            }
        }

        /// <summary>
        /// Order matters here: registration and rule configuration come first, then _ru is created,
        /// then the version check, then the logon status. The cache machine existence check and
        /// ValidateCacheMachineConfiguration run only after global replication is done; before that
        /// the method returns early.
        /// </summary>
        protected void HandleLoginAndRegister(PRMServerPairContext servers)
        {
            Register.HandleLoginAndRegister(servers);

            // subscribe to replication rule changes
            ReplicationRuleConfig.LoadReplicationConfig(servers.MasterServer.PrmDatabase, true);
            if (_ru == null)
            {
                _ru = PRMReplicationUtil.Instance(servers);
            }

            DoVersionCheck(servers);
            ReplicationStatusInfo.SetLogonAtStatus(servers, GetCacheMachineUid(servers), DateTime.UtcNow, _ru, this.Logger);

            string machineName = Environment.MachineName;
            Guid cacheMachineUid = Guid.Empty;
            bool globalReplicationDone = false;
            using (ObjectContext context = servers.CacheServer.PrmDatabase.GetObjectContext(this.GetType().ToString(), true))
            {
                //try to get cache machine uid
                globalReplicationDone = ReplicationClientRegistration.IsGlobalReplicationDone(context);
                if (!globalReplicationDone)
                {
                    return;
                }

                // Requires _ru, which is created a few lines above on the first call.
                cacheMachineUid = _ru.GetMachineUid(machineName, context);
            }
            // A missing cache machine row raises ReplicationConfigurationException, which Run
            // treats as terminal.
            if (cacheMachineUid.Equals(Guid.Empty))
            {
                string strMsg = string.Format("Cache machine '{0}' does not exist in '{1}' database, '{2}' server.", machineName,
                    servers.CacheServer.PrmDatabase.Database, servers.CacheServer.Server);

                throw new ReplicationConfigurationException(strMsg);
            }

            ValidateCacheMachineConfiguration(servers, this.Logger);
        }

        /// <summary>
        /// Purges only for a known cache machine that does not replicate everything, after global
        /// replication is done, and while the master is connected. Any of the early breaks ends the
        /// method without purging.
        /// </summary>
        protected void PurgePatient(string patients)
        {
            int maxRetries = 5;

            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    if (ReplicationSchedulerState.terminate == _state)
                    {
                        //in case of fatal failure or shutting down - seconds
                        break;
                    }

                    //call login and register just in case it has not been done before proceed
                    //this could happen in cache client after restart
                    HandleLoginAndRegister(_servers);

                    // Uses _ru, which the HandleLoginAndRegister call just above ensures exists.
                    ViewListCacheMachine cacheMachineInfo = _ru.GetCacheMachine(_servers.CacheServer.PrmDatabase, GetCacheMachineUid(_servers));

                    if (cacheMachineInfo == null || cacheMachineInfo.ReplicateEverything)
                    {
                        break;
                    }

                    using (ObjectContext context = _servers.CacheServer.PrmDatabase.GetObjectContext(this.GetType().ToString(), true))
                    {
                        bool globalReplicationDone = ReplicationClientRegistration.IsGlobalReplicationDone(context);

                        if (!globalReplicationDone)
                        {
                            break;
                        }
                    }

                    if (_servers.MasterServer.IsServerConnected)
                    {
                        DoPurge(patients);
                    }
                    break;
                }
                catch (Exception exception)
                {
                    Logging.LogException(this.Logger, "Error occurs in " + GetType().ToString(), exception);
                    // An unreachable endpoint is rethrown immediately so StartupReplication can
                    // mark the scheduler terminated.
                    if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                    {
                        throw;
                    }
                    else if (i < maxRetries - 1 && PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                    {
                    }
                    else if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the patient list to the cache database in batches, asking which patients to purge.
        /// Each uid in the reply is then purged from the "Person" table. An empty list returns at
        /// once.
        /// </summary>
        protected void DoPurge(string patients)
        {
            if (string.IsNullOrEmpty(patients))
            {
                return;
            }

            ILog logger = this.Logger;
            const int maxRetries = 5;

            DateTime processStartupDateTime = DateTime.UtcNow.ToUniversalTime();
            Dictionary<string, long> processStartupSyncVersions = null;
            XmlDocument patientsXmlDoc = new XmlDocument();
            XmlDocument xmlDoc;
            XmlDocument newXmlDoc;
            List<XmlElement> elements;
            try
            {
                bool skipCreateConflictMessage = false;
                Guid cacheMachineUid = GetCacheMachineUid(_servers);
                // Passing true reads the startup info from the cache database, the same source the
                // upload phase uses.
                GetProcessStartUpInfo(true, out skipCreateConflictMessage, out processStartupDateTime, out processStartupSyncVersions);
                // Loads xmlDoc, which MaxRows later uses to pick the batch size.
                ReplicationDataRetriever.InitMaxRowToRetry(_servers, out xmlDoc, logger);

                patientsXmlDoc.LoadXml(patients);
                // Elements are sorted by the text of their PurgeDate attribute, so the order is a
                // string comparison, not a date comparison.
                elements = patientsXmlDoc.SelectNodes("tables/table").OfType<XmlElement>().OrderBy(s => s.GetAttribute("PurgeDate")).ToList();
                if (elements == null || elements.Count() <= 0)
                {
                    return;
                }

                // 250 is only the starting batch size. On the first attempt it is replaced by
                // MaxRows for "PatientPurge", capped at maxCount, which MaxRows can also change
                // through its ref parameter.
                int count = 250;
                bool resetMaxXmlCount = true;
                int totalCount = elements.Count();
                for (int startIndex = 0; startIndex < totalCount;)
                {
                    string purgeItems = string.Empty;
                    int maxCount = count;
                    List<XmlElement> newElements = null;
                    IEnumerable<XmlElement> targetTables;

                    for (int retry = 0; retry < maxRetries; retry++)
                    {
                        try
                        {
                            // The batch size is recomputed on the first attempt and after each
                            // XmlException, passing the current retry index to MaxRows.
                            if (resetMaxXmlCount)
                            {
                                count = ReplicationDataRetriever.MaxRows("PatientPurge", retry, xmlDoc, ref maxCount, logger);
                                count = Math.Min(count, maxCount);
                                resetMaxXmlCount = false;
                            }

                            if (count > 0)
                            {
                                // Takes from the front of the remaining list. If count is zero or
                                // less, newElements stays null and the method returns below.
                                newElements = elements.Take(count).ToList();
                            }

                            if (newElements == null || newElements.Count() <= 0)
                            {
                                return;
                            }

                            // Wraps the batch in a tables root with one tab-indented element per
                            // line. For example, two elements give "<tables>", then two lines each
                            // beginning with a tab, then "</tables>".
                            string strDoc = newElements.Select(s => "\t" + s.OuterXml + "\r\n").Aggregate((current, next) => current + next);
                            strDoc = string.Format("<{0}>\r\n{1}</{0}>", "tables", strDoc);

                            using (ReplicationUtilities ru = new ReplicationUtilities())
                            {
                                purgeItems = ru.GetPatientsToPurge(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid, strDoc);
                            }
                            break;
                        }
                        catch (System.Exception exception)
                        {
                            // A non-fatal XmlException marks the batch size for recomputation and
                            // tries again. A fatal exception, or any other type, is rethrown.
                            if (ReplicationExceptionUtil.IsFatalException(exception)
                                || !PRMReplicationUtil.IsExceptionOfType(exception, typeof(XmlException))
                                || retry > maxRetries - 1)
                            {
                                if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(XmlException)) && retry > maxRetries - 1)
                                {
                                    Logging.LogException(Logger, "Max retry on XmlException exceeded.", exception);
                                    return;
                                }
                                else
                                {
                                    throw;
                                }
                            }

                            resetMaxXmlCount = true;
                        }
                    }

                    if (newElements != null)
                    {
                        // Drops every element whose OuterXml matches one just sent, so the next
                        // Take starts at the following batch. Exact duplicates of a sent element
                        // are dropped as well.
                        elements = elements.Except(newElements, (s, t) => s.OuterXml.Equals(t.OuterXml)).ToList();
                    }

                    // Only a reply that starts with "<tables" is parsed. Any other reply is
                    // treated as holding nothing to purge for this batch.
                    if (!string.IsNullOrEmpty(purgeItems) && purgeItems.StartsWith("<tables"))
                    {
                        newXmlDoc = new XmlDocument();
                        newXmlDoc.LoadXml(purgeItems);
                        targetTables = newXmlDoc.SelectNodes("tables/table").OfType<XmlElement>();
                        if (targetTables != null && targetTables.Count() > 0)
                        {
                            foreach (XmlElement elementItem in targetTables)
                            {
                                Guid uid = Guid.Empty;

                                // Only a uid attribute that parses to a non-empty Guid is purged;
                                // other table elements are skipped.
                                if (Guid.TryParse(elementItem.GetAttribute("uid"), out uid) && !uid.Equals(Guid.Empty))
                                {
                                    for (int retry = 0; retry < maxRetries; retry++)
                                    {
                                        try
                                        {
                                            using (ReplicationCacheTables replicationCacheTables = new ReplicationCacheTables())
                                            {
                                                replicationCacheTables.ProcessStartDateTime = processStartupDateTime;
                                                replicationCacheTables.ProcessSyncReceivedAnchors = processStartupSyncVersions;
                                                replicationCacheTables.SkipCreateConflictMessage = skipCreateConflictMessage;
                                                // Each purge gets its own ReplicationCacheTables,
                                                // carrying the same startup timestamp, anchors and
                                                // conflict flag.
                                                replicationCacheTables.Purge(_servers, cacheMachineUid, "Person", uid);
                                            }
                                            break;
                                        }
                                        catch (System.Exception exception)
                                        {
                                            Logging.LogError(Logger, string.Format("Failed to purge patient {0}", uid), exception);
                                            if (ReplicationExceptionUtil.HandleRetry(exception, retry))
                                            {
                                            }
                                            else
                                            {
                                                throw;
                                            }
                                        }
                                    }
                                }
                            }
                            // Once a batch's reply contains table elements and those have been
                            // processed, the method returns without sending further batches.
                            return;
                        }
                    }

                    // For example, with 600 elements and a count of 250, batches start at indexes
                    // 0, 250 and 500, and the last one takes the remaining 100 elements from the
                    // front of the shrunken list.
                    startIndex += count;
                }
            }
            finally
            {
                processStartupSyncVersions = null;
                elements = null;
                newXmlDoc = null;
            }
        }

        /// <summary>
        /// Fetches the mode, the override state and the queue uid from the master; the last two are
        /// written straight into fields through the lambda's out arguments. Only when the mode
        /// changes does it touch _processState: OverrideUpload clears it to none, OverrideDownload
        /// sets it to upload, and Normal leaves it alone.
        /// </summary>
        protected void GetReplicationModeFromMasterServer(PRMServerPairContext servers)
        {
            bool isDisposeAndCloseConection = false;

            for (int i = 0; i < 5; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    ListCacheMachine.ReplicationModes replicationMode = ListCacheMachine.ReplicationModes.Normal;

                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                    WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                    {
                        service.GetReplicationMode(servers.MasterServer.PrmDatabase, Environment.MachineName
                        , out replicationMode, out _overrideProcessState, out _overrideProcessStateQueueUid);
                    }, client);

                    // The first successful call always counts as a change, because
                    // _replicationMode starts as null.
                    if (!_replicationMode.HasValue || _replicationMode.Value != replicationMode)
                    {
                        _replicationMode = replicationMode;
                        switch (_replicationMode)
                        {
                            case ListCacheMachine.ReplicationModes.OverrideUpload:
                                {
                                    _processState = ReplicationProcessState.none;
                                }
                                break;
                            case ListCacheMachine.ReplicationModes.OverrideDownload:
                                {
                                    _processState = ReplicationProcessState.upload;
                                }
                                break;
                        }
                    }

                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs after every attempt. It closes the client when the exception was
                    // flagged for dispose-and-close.
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }
        }

        protected Guid GetCacheMachineUid(PRMServerPairContext servers)
        {
            // Looked up once and cached for the scheduler's lifetime. The servers argument matters
            // only on that first lookup, and an empty result means the lookup is repeated on the
            // next call.
            if (_myUid.Equals(Guid.Empty))
            {
                _myUid = ReplicationServiceTask.CacheMachineUid(servers, true);
            }

            return _myUid;
        }

        /// <summary>
        /// Requires a current server runtime context. If SQL change tracking is off in the cache
        /// database, it loads the retention period and the table list from the master and enables
        /// tracking locally with them. Then, when ReplicationVersionCheck is set, it sends the
        /// assembly and database versions to the master for checking.
        /// </summary>
        protected void DoVersionCheck(PRMServerPairContext servers)
        {
            ServerRuntimeContext srtc = ServerRuntimeContext.CurrentRuntimeContext;
            if (srtc == null)
            {
                throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");
            }

            bool isDisposeAndCloseConection = false;

            using (ReplicationUtilities ru = new ReplicationUtilities())
            {
                bool isCacheServer = true;
                string error = string.Empty;
                if (!ru.IsSqlChangeTrackingEnabled(servers.CacheServer.PrmDatabase, Environment.MachineName, isCacheServer, out error))
                {
                    int retentionPeriod = 0;
                    string tableToDisableSqlChangeTrackingXML = string.Empty;

                    isDisposeAndCloseConection = false;

                    // If all five attempts fail and HandleRetry allows each one, tracking is still
                    // enabled below with a retention period of 0 and an empty table list.
                    for (int i = 0; i < 5; i++)
                    {
                        WCFClientChannel<IReplicationUtilities> client = null;
                        try
                        {
                            client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                            WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                            {
                                service.LoadSqlChangeTrackingSetting(servers.MasterServer.PrmDatabase, Environment.MachineName, out retentionPeriod, out tableToDisableSqlChangeTrackingXML);
                            }, client);

                            break;
                        }
                        catch (Exception exception)
                        {
                            isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                            if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                            {
                                throw;
                            }
                        }
                        finally
                        {
                            client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                        }
                    }

                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            ru.EnableSqlChangeTrackingWithOverrideSetting(servers.CacheServer.PrmDatabase, Environment.MachineName, isCacheServer, retentionPeriod, tableToDisableSqlChangeTrackingXML);
                            break;
                        }
                        catch (Exception exception)
                        {
                            if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                            {
                                throw;
                            }
                        }
                    }
                }
            }

            if (servers.ReplicationVersionCheck)
            {
                isDisposeAndCloseConection = false;

                for (int i = 0; i < 5; i++)
                {
                    WCFClientChannel<IReplicationUtilities> client = null;
                    try
                    {
                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                        WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                        {
                            service.DoVersionCheck(servers.MasterServer.PrmDatabase, Environment.MachineName, true,
                                srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                                srtc.GetAssemblyVersion("Framework.dll"),
                                srtc.GetPRMDBVersion(servers.CacheServer.PrmDatabase));
                        }, client);
                        break;
                    }
                    catch (Exception exception)
                    {
                        isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                        if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                    }
                }
            }
        }

        /// <summary>
        /// Loads this machine's configuration XML from the cache database and asks the master to
        /// validate it. A false result is logged and raised as ReplicationConfigurationException,
        /// which stops Run.
        /// </summary>
        protected void ValidateCacheMachineConfiguration(PRMServerPairContext servers, ILog logger)
        {
            string cacheMachineConfig = string.Empty;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    using (ReplicationUtilities ru = new ReplicationUtilities())
                    {
                        cacheMachineConfig = ru.LoadCacheMachineConfiguration(servers.CacheServer.PrmDatabase, Environment.MachineName, GetCacheMachineUid(_servers));
                    }
                }
                catch (Exception exception)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                    // continue skips the break below, so another attempt follows. If all five
                    // attempts fail, the empty configuration string is sent to the master as it
                    // is.
                    continue;
                }

                break;
            }

            string errorMsg = string.Empty;
            bool retVal = false;
            bool isDisposeAndCloseConection = false;

            for (int i = 0; i < 5; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                    retVal = WCFConnectionCache.Invoke<IReplicationUtilities, bool>(service =>
                    {
                        return service.ValidateCacheMachineConfig(servers.MasterServer.PrmDatabase, Environment.MachineName,
                            cacheMachineConfig, out errorMsg);
                    }, client);
                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }

            if (!retVal)
            {
                Logging.LogError(logger, "Replication Scheduler task failed to start because replication configuration errors: " + errorMsg);
                throw new ReplicationConfigurationException(errorMsg);
            }
        }

        /// <summary>
        /// Get the process status from replication settings.
        /// </summary>
        protected void LoadProcessStatusFromDB(Guid cacheMachineUid, ILog logger)
        {
            // The mode is always refreshed first, which can change _processState. The database is
            // read only when no state is held, or when the state is none under the Normal mode.
            GetReplicationModeFromMasterServer(_servers);
            if (!_processState.HasValue || (_processState.HasValue && _processState.Value.Equals(ReplicationProcessState.none) && _replicationMode.HasValue && _replicationMode.Value.Equals(ListCacheMachine.ReplicationModes.Normal)))
            {
                int maxRetries = 5;
                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        using (ObjectContext dbContext = _servers.CacheServer.PrmDatabase.GetObjectContext(this.GetType().ToString(), true))
                        {
                            using (new ObjectContextUnloadType(dbContext, typeof(ReplicationSettings)))
                            {
                                ReplicationSettingsFactory factory = new ReplicationSettingsFactory(dbContext);
                                DynamicQualifier dq = new DynamicQualifier();
                                dq.AppendCondition("Name", "Replication.ProcessStatus");
                                dq.AppendCondition("GuidValue", cacheMachineUid.ToString());
                                FetchSpecification fs = new FetchSpecification(factory.EntityMap);
                                fs.FetchLimit = 1;
                                fs.Qualifier = dq.Qualifer;

                                ReplicationSettings replicationSetting = factory.FindFirst(fs);
                                // A cache machine with no stored row gets one created with upload,
                                // so a fresh machine begins with the upload phase.
                                if (replicationSetting == null)
                                {
                                    replicationSetting = factory.CreateObject();
                                    replicationSetting.Name = "Replication.ProcessStatus";
                                    replicationSetting.GuidValue = cacheMachineUid;
                                    replicationSetting.IntegerValue = (int)ReplicationProcessState.upload;
                                    dbContext.SaveChanges(true, 3636);
                                }
                                _processState = (ReplicationProcessState)replicationSetting.IntegerValue;
                            }
                        }
                        break;
                    }
                    catch (Exception exception)
                    {
                        // NotAuthenticatedException is rethrown immediately even when HandleRetry
                        // would allow another attempt. The logging can also set _state to
                        // terminate.
                        if (!ReplicationExceptionUtil.HandleRetry(exception, i) || PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                        {
                            string statusMessage = string.Empty;
                            LogReplicationException(false, exception, ref statusMessage);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the next phase under the same Name and GuidValue key that LoadProcessStatusFromDB
        /// reads, creating the row if it is missing.
        /// </summary>
        protected void UpdateProcessStatusFromDB(Guid cacheMachineUid, ReplicationProcessState processState)
        {
            //process override by app server do not update and save
            if (!ListCacheMachine.ReplicationModes.Normal.Equals(_replicationMode) || _overrideProcessState.HasValue)
            {
                return;
            }

            // The in-memory state changes before the save, so it keeps the new value even when the
            // save below fails.
            _processState = processState;
            int maxRetries = 5;
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    using (ObjectContext dbContext = _servers.CacheServer.PrmDatabase.GetObjectContext(this.GetType().ToString(), true))
                    {
                        ReplicationSettingsFactory factory = new ReplicationSettingsFactory(dbContext);
                        DynamicQualifier dq = new DynamicQualifier();
                        dq.AppendCondition("Name", "Replication.ProcessStatus");
                        dq.AppendCondition("GuidValue", cacheMachineUid.ToString());
                        FetchSpecification fs = new FetchSpecification(factory.EntityMap);
                        fs.FetchLimit = 1;
                        fs.Qualifier = dq.Qualifer;
                        ReplicationSettings replicationSetting = factory.FindFirst(fs);

                        if (replicationSetting == null)
                        {
                            replicationSetting = factory.CreateObject();
                            replicationSetting.Name = "Replication.ProcessStatus";
                            replicationSetting.GuidValue = cacheMachineUid;
                        }
                        replicationSetting.IntegerValue = (int)processState;
                        dbContext.SaveChanges(true, 3636);
                    }
                    break;
                }
                catch (Exception exception)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i) || PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                    {
                        string statusMessage = string.Empty;
                        LogReplicationException(false, exception, ref statusMessage);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to machines that replicate everything, or whose ReplicateEverything value
        /// is null. When global replication is not complete and STS reconfiguration info is
        /// present, the local configuration is validated, and on success that info is deleted on
        /// the master.
        /// </summary>
        protected void ValidateSTSConfig()
        {
            bool isDisposeAndCloseConection = false;

            const int maxRetries = 5;
            for (int i = 0; i < maxRetries; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;

                try
                {
                    if (ReplicationSchedulerState.terminate == _state)
                    {
                        //in case of fatal failure or shutting down - seconds
                        break;
                    }

                    //call login and register just in case it has not been done before proceed
                    //this could happen in cache client after restart
                    HandleLoginAndRegister(_servers);

                    Guid cacheMachineUid = GetCacheMachineUid(_servers);
                    ViewListCacheMachine cacheMachineInfo = _ru.GetCacheMachine(_servers.CacheServer.PrmDatabase, cacheMachineUid);

                    // Skips machines that are unknown, or whose ReplicateEverything is set and
                    // false.
                    if (cacheMachineInfo == null || (!cacheMachineInfo.IsDBNullValue("ReplicateEverything") && !cacheMachineInfo.ReplicateEverything))
                    {
                        break;
                    }

                    bool retVal = false;
                    using (ReplicationUtilities ru = new ReplicationUtilities())
                    {
                        if (!ru.IsGlobalReplicationComplete(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid)
                            && ru.HasSTSReconfigInfo(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid))
                        {
                            retVal = ru.ValidateSTSCacheMachineConfig(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid);
                        }
                    }

                    if (retVal)
                    {
                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                        WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                        {
                            service.DeleteSTSReconfigInfo(_servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid); 
                        }, client);
                    }
                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                    {
                        throw;
                    }
                    else if (i < maxRetries - 1 && PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                    {
                    }
                    else if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }
        }

        /// <summary>
        /// Runs the migration steps only for a known cache server that has finished global
        /// replication and has no pending STS reconfiguration info.
        /// </summary>
        protected void ProcessCriticalItem()
        {
            const int maxRetries = 5;
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    if (ReplicationSchedulerState.terminate == _state)
                    {
                        //in case of fatal failure or shutting down - seconds
                        break;
                    }

                    //call login and register just in case it has not been done before proceed
                    //this could happen in cache client after restart
                    HandleLoginAndRegister(_servers);

                    Guid cacheMachineUid = GetCacheMachineUid(_servers);

                    ViewListCacheMachine cacheMachineInfo = _ru.GetCacheMachine(_servers.CacheServer.PrmDatabase, cacheMachineUid);

                    if (cacheMachineInfo == null)
                    {
                        break;
                    }

                    using (ReplicationUtilities ru = new ReplicationUtilities())
                    {
                        //make sure the cache machine has database and it has done the first time sync and has no STS config info pending
                        if (!ru.IsCacheServer(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid)
                            || !ru.IsGlobalReplicationComplete(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid)
                            || ru.HasSTSReconfigInfo(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid))
                        {
                            break;
                        }
                    }

                    ProcessMigrationItem_Upload(cacheMachineUid);
                    ProcessMigrationItem_Download(cacheMachineUid);
                    break;
                }
                catch (Exception exception)
                {
                    if (PRMReplicationUtil.IsExceptionOfType(exception, typeof(System.ServiceModel.EndpointNotFoundException)))
                    {
                        throw;
                    }
                    else if (i < maxRetries - 1 && PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException)))
                    {
                    }
                    else if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
            }
        }

        protected void ProcessMigrationItem_Upload(Guid cacheMachineUid)
        {
            string migrationItem = string.Empty;

            using (ReplicationUtilities ru = new ReplicationUtilities())
            {
                migrationItem = ru.LoadMigrationXml(_servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid);
            }
        }

        /// <summary>
        /// The version check and the migration XML load share one client per attempt, so a failure
        /// in either retries both.
        /// </summary>
        protected void ProcessMigrationItem_Download(Guid cacheMachineUid)
        {
            string migrationItem = string.Empty;
            ServerRuntimeContext srtc = ServerRuntimeContext.CurrentRuntimeContext;
            if (srtc == null)
            {
                throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");
            }

            bool isDisposeAndCloseConection = false;

            for (int i = 0; i < 5; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                    WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                    {
                        service.DoVersionCheck(_servers.MasterServer.PrmDatabase, Environment.MachineName, true,
                            srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                            srtc.GetAssemblyVersion("Framework.dll"),
                            srtc.GetPRMDBVersion(_servers.CacheServer.PrmDatabase));
                    }, client);
                    migrationItem = WCFConnectionCache.Invoke<IReplicationUtilities, string>(service => { return service.LoadMigrationXml(_servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid); }, client);
                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }
        }

        /// <summary>
        /// Download only, and only for a cache server that has finished global replication and has
        /// no STS info pending. It keeps fetching merge items from the master and applying them
        /// until a reply is empty or does not start with "&lt;root&gt;".
        /// </summary>
        protected void ProcessMergeItem(Guid cacheMachineUid, bool isUpload, bool skipCreateConflictMessage, DateTime processStartupDateTime, Dictionary<string, long> processStartupSyncVersions)
        {
            if (isUpload)
            {
                return;
            }

            bool localReplDone;
            using (ReplicationUtilities ru = new ReplicationUtilities())
            {
                bool isCacheServer = ru.IsCacheServer(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid);
                bool globlaReplDone = ru.IsGlobalReplicationComplete(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid);
                bool hasSts = ru.HasSTSReconfigInfo(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid);
                if (!isCacheServer || !globlaReplDone || hasSts)
                {
                    return;
                }
            }

            localReplDone = false;
            do
            {
                // This fetch has no retry loop of its own; its failures go to the retry loop of
                // the download phase in StartupReplication.
                string xmlDoc = WCFConnectionCache.Invoke<IReplicationUtilities, string>(service => { return service.LoadMergeItemXml(_servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid, string.Empty, Guid.Empty); }, _servers.MasterServer.GetURI, null, null, null, true);
                localReplDone = !string.IsNullOrEmpty(xmlDoc) && xmlDoc.StartsWith("<root>");

                if (localReplDone)
                {
                    XmlDocument xdoc = new XmlDocument();
                    IEnumerable<IGrouping<string, XmlElement>> tableGroups;
                    try
                    {
                        xdoc.LoadXml(xmlDoc);
                        // Objects are grouped by tableName. For example, a reply with objects for
                        // tables A, A and B yields two ApplyDeleteOrMerge calls: one with the two
                        // A objects and one with the B object.
                        tableGroups = xdoc.SelectNodes("root/object").OfType<XmlElement>().GroupBy(s => s.GetAttribute("tableName"));
                        if (tableGroups != null && tableGroups.Count() > 0)
                        {
                            foreach (IGrouping<string, XmlElement> tableItem in tableGroups)
                            {
                                string tableName = tableItem.Key;
                                string strDoc = tableItem.Select(s => "\t\t" + s.OuterXml + "\r\n").Aggregate((current, next) => current + next);

                                // Each group is rewrapped as a root element containing a MergeItem
                                // element that holds the group's objects.
                                strDoc = string.Format("<{0}>\r\n\t<{1}>{2}\t</{1}>\r\n</{0}>", "root", "MergeItem", strDoc);
                                using (ReplicationCacheTables replicationCacheTables = new ReplicationCacheTables())
                                {
                                    replicationCacheTables.ProcessStartDateTime = processStartupDateTime;
                                    replicationCacheTables.ProcessSyncReceivedAnchors = processStartupSyncVersions;
                                    replicationCacheTables.SkipCreateConflictMessage = skipCreateConflictMessage;
                                    replicationCacheTables.SyncTableEvent += new EventHandler<ReplicationSyncTableEventArgs>(replicationCacheTables.SaveData);

                                    try
                                    {
                                        // ProcessStartDateTime.Value is safe to read here because
                                        // it was set a few lines above. _ru must already exist to
                                        // supply FirstInstallDate.
                                        replicationCacheTables.ApplyDeleteOrMerge(_servers, cacheMachineUid, isUpload, tableName, strDoc, _ru.FirstInstallDate, replicationCacheTables.ProcessStartDateTime.Value, true, 0, 0);                                       
                                    }
                                    finally
                                    {
                                        replicationCacheTables.SyncTableEvent -= new EventHandler<ReplicationSyncTableEventArgs>(replicationCacheTables.SaveData);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        xdoc = null;
                        tableGroups = null;
                    }
                }
            }
            while (localReplDone);
        }

        /// <summary>
        /// The target database follows the phase: an upload clears the info in the cache database,
        /// and a download clears it on the master.
        /// </summary>
        protected void DeleteProcessStartUpInfo(PRMServerPairContext servers, Guid cacheMachineUid, bool isUpload, ILog logger)
        {
            bool isDisposeAndCloseConection = false;

            for (int i = 0; i < 5; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    if (isUpload)
                    {
                        using (ReplicationUtilities ru = new ReplicationUtilities())
                        {
                            ru.DeleteProcessStartUpInfo(servers.CacheServer.PrmDatabase, Environment.MachineName);
                        }
                    }
                    else
                    {
                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                        WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                        {
                            service.DeleteProcessStartUpInfo(servers.MasterServer.PrmDatabase, Environment.MachineName);
                        }, client)
                            ;
                    }
                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }
        }

        /// <summary>
        /// Asks the master for the interval in seconds, making up to five attempts that log each
        /// failure without calling HandleRetry. If the master fails or returns a negative value, it
        /// falls back to 30, then to the cache machine's TriggerReplicationSeconds, and if that is
        /// null to the practice settings value. For example, when the master fails and the machine
        /// row holds 60, the result is 60; when neither setting has a value, it is 30.
        /// </summary>
        protected int GetReplicationInterval(PRMServerPairContext servers, Guid cacheMachineUid, ILog logger)
        {
            bool retVal = false;
            int replicationSchedulingTimer = -1;
            bool isDisposeAndCloseConection = false;

            for (int i = 0; i < 5; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                    retVal = WCFConnectionCache.Invoke<IReplicationUtilities, bool>(service =>
                    {
                        return service.GetReplicationInterval(_servers.MasterServer.PrmDatabase, Environment.MachineName,
                            out replicationSchedulingTimer);
                    }, client);
                    // A reply of false still ends the loop, and then the fallback below applies.
                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    retVal = false;
                    replicationSchedulingTimer = -1;
                    Logging.LogError(logger, string.Format("Error occurs in {0}.", GetType().ToString()), exception);
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }

            if (!retVal || replicationSchedulingTimer < 0)
            {
                replicationSchedulingTimer = 30;
                retVal = true;
                using (ObjectContext context = servers.CacheServer.PrmDatabase.GetObjectContext(GetType().ToString(), true))
                {
                    using (new ObjectContextUnloadType(context, typeof(PracticeSettings), typeof(ViewListCacheMachine), typeof(ListCacheMachine)))
                    {
                        DynamicQualifier dq = new DynamicQualifier();
                        dq.AppendCondition("CacheMachineUid", DynamicQualifier.ComparisonType.Equal, cacheMachineUid);
                        ViewListCacheMachineFactory factory = new ViewListCacheMachineFactory(context);
                        FetchSpecification fs = new FetchSpecification(factory.EntityMap);
                        fs.FetchLimit = 1;
                        fs.Qualifier = dq.Qualifer;
                        ViewListCacheMachine cacheMachineInfo = factory.FindFirst(fs);
                        if (cacheMachineInfo == null || cacheMachineInfo.IsDBNullValue("TriggerReplicationSeconds"))
                        {
                            PracticeSettingsFactory psFactory = new PracticeSettingsFactory(context);
                            PracticeSettings pracitceSettings = psFactory.FindFirst(
                                "PracticeSettingsUid != null",
                                new object[0]);
                            if (pracitceSettings == null || pracitceSettings.IsDBNullValue("TriggerReplicationSeconds"))
                            {
                                return replicationSchedulingTimer;
                            }
                            else
                            {
                                retVal = true;
                                replicationSchedulingTimer = pracitceSettings.TriggerReplicationSeconds;
                            }
                        }
                        else
                        {
                            replicationSchedulingTimer = cacheMachineInfo.TriggerReplicationSeconds;
                        }
                    }
                }
            }
            return replicationSchedulingTimer;
        }

        /// <summary>
        /// Download only. It fetches this machine's uid and configuration XML from the master and
        /// saves the XML into the cache database. An empty uid means the master no longer matches,
        /// and the resulting configuration exception stops Run.
        /// </summary>
        protected void UpdateCacheMachine(PRMServerPairContext servers, Guid cacheMachine, bool isUpload, ILog logger)
        {
            if (isUpload)
            {
                return;
            }

            Guid cacheMachineUid = Guid.Empty;
            string cacheMachineXML = string.Empty;
            bool isDisposeAndCloseConection = false;

            for (int i = 0; i < 5; i++)
            {
                // Both values are reset on every attempt, so a failed attempt cannot leave partial
                // values behind.
                cacheMachineUid = Guid.Empty;
                cacheMachineXML = string.Empty;
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                    WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                    {
                        service.GetCacheMachineXML(servers.MasterServer.PrmDatabase, Environment.MachineName, out cacheMachineUid, out cacheMachineXML);
                    }, client);
                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }

            if (cacheMachineUid.Equals(Guid.Empty))
            {
                string errorMsg = string.Format("Replication cannot be performed because the master server’s configuration no longer matches the local configuration.\r\nURL={0}.", Environment.MachineName);
                throw new ReplicationConfigurationException(errorMsg);
            }

            for (int i = 0; i < 5; i++)
            {
                try
                {
                    using (ReplicationUtilities ru = new ReplicationUtilities())
                    {
                        ru.SaveCacheMachineXML(servers.CacheServer.PrmDatabase, Environment.MachineName,
                            isUpload, cacheMachineXML);
                    }
                    break;
                }
                catch (Exception exception)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from now, null anchors and no skip flag. An upload reads the startup info from
        /// the cache database and a download reads it from the master; both then read the
        /// conflict-message setting from the master. A failure anywhere repeats the whole pair of
        /// reads.
        /// </summary>
        protected void GetProcessStartUpInfo(bool isUpload, out bool skipCreateConflictMessage, out DateTime processStartupDateTime, out Dictionary<string, long> processStartupSyncVersions)
        {
            skipCreateConflictMessage = false;
            processStartupDateTime = DateTime.UtcNow;
            processStartupSyncVersions = null;

            for (int i = 0; i < 5; i++)
            {
                try
                {
                    if (isUpload)
                    {
                        using (ReplicationUtilities ru = new ReplicationUtilities())
                        {
                            ru.GetProcessStartUpInfo(_servers.CacheServer.PrmDatabase, Environment.MachineName,
                                true, out processStartupDateTime, out processStartupSyncVersions);
                        }
                    }
                    else
                    {
                        GetProcessStartUpInfoFromMasterServer(out processStartupDateTime, out processStartupSyncVersions);
                    }

                    GetCreateConflictMessageSettingFromMasterServer(out skipCreateConflictMessage);
                    break;
                }
                catch (Exception exception)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Precedence is override, then stored state, then none. None matches no phase, so
        /// StartupReplication runs no phase work.
        /// </summary>
        protected ReplicationProcessState ProcessState
        {
            get
            {
                if (_overrideProcessState.HasValue)
                {
                    return _overrideProcessState.Value;
                }

                if (_processState.HasValue)
                {
                    return _processState.Value;
                }

                return ReplicationProcessState.none;
            }
        }

        /// <summary>
        /// No-op when the master reported no queue entry. The uid is not cleared after the delete,
        /// so each phase in the same pass sends it again until the next mode fetch replaces it.
        /// </summary>
        protected void DeleteOverrideProcessStateQueue()
        {
            if (!_overrideProcessStateQueueUid.HasValue)
            {
                return;
            }

            bool isDisposeAndCloseConection = false;

            for (int i = 0; i < 5; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;

                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                    WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                    {
                        service.DeleteOverrideProcessStateQueue(_servers.MasterServer.PrmDatabase, Environment.MachineName,
                            _overrideProcessStateQueueUid.Value);
                    }
                    , client);
                    break;
                }
                catch (Exception exception)
                {
                    isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(exception);
                    if (!ReplicationExceptionUtil.HandleRetry(exception, i))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
                }
            }
        }

        /// <summary>
        /// Passes only the cache machine uid. StartDownloadTask therefore starts a task when none
        /// exists but never restarts an existing healthy one.
        /// </summary>
        protected void ConfigureMaintenanceTask()
        {
            if (_state != ReplicationSchedulerState.terminate)
            {
                object[] args = new object[1];

                args[0] = GetCacheMachineUid(_servers);

                IContext[] contexts = new IContext[] { _servers };

                StartDownloadTask(contexts, args, Logger);
            }
        }

        /// <summary>
        /// Cancels every maintenance task with AutoDispose set. Exceptions are logged and not
        /// rethrown, so the terminate paths in Run continue.
        /// </summary>
        protected void TerminateMaintenanceTask()
        {
            try
            {
                ServiceTaskManager taskManager = new ServiceTaskManager();
                AsyncTask[] backgroundTasks = ServiceTaskManager.GetAsyncTask(typeof(ReplicationMaintenanceTask));

                if (backgroundTasks != null && backgroundTasks.Count() > 0)
                {
                    for (int index = 0; index < backgroundTasks.Count(); index++)
                    {
                        AsyncTask taskItem = backgroundTasks.ElementAt(index);
                        if (taskItem != null)
                        {
                            taskItem.AutoDispose = true;
                            taskManager.Cancel(taskItem.ID);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.LogError(Logger, "Error occurs in TerminateMaintenanceTask", exception);
            }
        }

        /// <summary>
        /// Makes a single attempt; GetProcessStartUpInfo provides the retries. The out values are
        /// assigned only after the call succeeds, and on failure the exception is rethrown after
        /// flagging the client for disposal.
        /// </summary>
        protected void GetProcessStartUpInfoFromMasterServer(out DateTime processStartupDateTime, out Dictionary<string, long> processStartupSyncVersions)
        {
            DateTime startupDateTime = DateTime.UtcNow.ToUniversalTime();
            Dictionary<string, long> startupSyncVersions = null;
            bool isDisposeAndCloseConection = false;

            WCFClientChannel<IReplicationUtilities> client = null;
            try
            {
                client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                {
                    service.GetProcessStartUpInfo(_servers.MasterServer.PrmDatabase, Environment.MachineName,
                        true, out startupDateTime, out startupSyncVersions);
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
            processStartupDateTime = startupDateTime;
            processStartupSyncVersions = startupSyncVersions;
        }

        protected void GetCreateConflictMessageSettingFromMasterServer(out bool skipCreateConflictMessage)
        {
            bool createConflictMessageSetting = false;
            bool isDisposeAndCloseConection = false;

            WCFClientChannel<IReplicationUtilities> client = null;
            try
            {
                client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                // The bool the service returns is discarded; only the out value is passed on to
                // skipCreateConflictMessage.
                WCFConnectionCache.Invoke<IReplicationUtilities, bool>(service =>
                {
                    return service.GetCreateConflictMessageSetting(_servers.MasterServer.PrmDatabase, Environment.MachineName,
                        out createConflictMessageSetting);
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
            skipCreateConflictMessage = createConflictMessageSetting;
        }
    }
}
