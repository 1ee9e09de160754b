/*
 * Runs a replication task on a cache server that, on a schedule the master server supplies, pulls
 * exported table data from the master over WCF and imports it into the cache server's database.
 * Start picks the server pair and cache machine id, then either does one download at once or
 * enters Run. Run loops through login, a version check, resuming an interrupted import through
 * ProcessImport, waiting until the next scheduled time, and StartDownload. A download goes from
 * settings to ExportData on the master, SaveData of the inline file, SaveDownloadFileInfo,
 * LoadFile for the remaining files and ImportData, with the file list kept in the cache's
 * download-file info so ProcessImport can pick up an unfinished set later. All methods share the
 * inherited _state: processStart marks a download or import in progress, run means idle, and
 * terminate ends the loop.
 */
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Xml;
using cyviRix.FrameworkBO.Replication;
using Neo.Core.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using System.Xml.XPath;

namespace cyviRix.Framework.Replication
{
    /// <summary>
    /// Holds no fields of its own; every method works from the server pair, the cache machine id
    /// and the inherited _state, _runNowEvent and Cancel.
    /// </summary>
    public class ReplicationMaintenanceTask : ReplicationServiceTask
    {
        public ReplicationMaintenanceTask()
            : base() { }

        /// <summary>
        /// Returns 0L on every normal exit; failures leave _state at terminate and surface as
        /// exceptions. parameters is optional: a Guid in slot 0 chooses the cache machine, and the
        /// string "StartDownload" in any slot runs a single StartDownload instead of the loop.
        /// </summary>
        public override object Start(object[] parameters, IContext[] contexts)
        {
            // Every version check reads assembly and database versions from this context, so
            // without it the task is marked terminate before throwing.
            ServerRuntimeContext srtc = ServerRuntimeContext.CurrentRuntimeContext;
            if (null == srtc)
            {
                _state = ReplicationServiceTaskState.terminate;
                throw new Exception("Failed to get server runtime context in Replication maintenance task");
            }

            PRMServerPairContext servers = null;
            // The first PRMServerPairContext in contexts wins; any later ones are ignored.
            foreach (IContext context in contexts)
            {
                if (context is PRMServerPairContext)
                {
                    servers = context as PRMServerPairContext;
                    break;
                }
            }

            if (servers == null)
            {
                // Without a server pair neither the master nor the cache database is known, so the
                // task cannot run at all.
                _state = ReplicationServiceTaskState.terminate;
                throw new Exception("Replication maintenance task was started without a PRMServerPairContext");
            }

            Guid cacheMachineUid = Guid.Empty;
            // Only a boxed Guid at index 0 counts; a string or any other value there leaves
            // cacheMachineUid empty so it is looked up below.
            if ((parameters != null) && (parameters.Count() > 0))
            {
                if (parameters[0] is Guid)
                {
                    cacheMachineUid = (Guid)parameters[0];
                }
            }

            // Both an empty Guid passed in and no Guid at all fall back to GetCacheMachineUid on
            // the server pair.
            if (cacheMachineUid.Equals(Guid.Empty))
            {
                cacheMachineUid = GetCacheMachineUid(servers);
            }

            if (parameters != null && parameters.Count() > 0)
            {
                // Any element equal to "StartDownload", at any index, selects the one-shot path;
                // elements that are not strings make the lambda return false.
                if (parameters.Any(s =>
                {
                    bool ignore = false;
                    if (s is string)
                    {
                        string spName = (string)s;
                        if (spName.Equals("StartDownload"))
                        {
                            ignore = true;
                        }
                    }
                    return ignore;
                }))
                {
                    // One-shot path: a single download attempt without the version check, resume
                    // step or scheduled wait that Run performs, then return.
                    StartDownload(servers, cacheMachineUid, srtc);
                    return 0L;
                }
            }

            Run(servers, cacheMachineUid, srtc);

            return 0L;
        }

        /// <summary>
        /// Loops until Cancel is set or _state becomes terminate, doing one scheduled download per
        /// pass. Each pass logs in, checks that download is enabled, optionally runs the version
        /// check, resumes any interrupted import, sleeps until the next scheduled start, then
        /// downloads.
        /// </summary>
        protected void Run(PRMServerPairContext servers, Guid cacheMachineUid, ServerRuntimeContext srtc)
        {
            while (!Cancel)
            {
                try
                {
                    // A processStart left behind by a previous pass is cleared to run, so the
                    // guards in StartDownload and ProcessImport don't treat it as work still in
                    // progress.
                    if (_state == ReplicationServiceTaskState.processStart)
                    {
                        _state = ReplicationServiceTaskState.run;
                    }
                    if (_state == ReplicationServiceTaskState.terminate)
                    {
                        break;
                    }

                    // Login and registration are repeated at the start of every pass, before any
                    // call to the master.
                    Register.HandleLoginAndRegister(servers);

                    // A disabled download ends the whole task, not just this pass.
                    if (!IsDownloadEnabled(servers, cacheMachineUid))
                    {
                        _state = ReplicationServiceTaskState.terminate;
                        Util.Logging.LogMessage(Logger(servers), "Download is disabled.");
                        break;
                    }

                    if (servers.ReplicationVersionCheck)
                    {
                        bool retryInvalidIdentityTokenException = false;
                        // Up to five attempts; retryCount is given to HandleRetry, and a false
                        // result rethrows. If every attempt fails without a rethrow, the loop
                        // simply ends and the pass continues.
                        for (int retryCount = 0; retryCount < 5; retryCount++)
                        {
                            WCFClientChannel<IReplicationUtilities> client = null;
                            try
                            {
                                // A channel to the master's URI is taken from WCFConnectionCache
                                // afresh for each attempt.
                                client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI);

                                // Sends the master's database name, this machine's name, the
                                // versions of the two named assemblies and the cache database's
                                // version; this pass relies only on whether the call throws.
                                WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                                {
                                    service.DoVersionCheck(servers.MasterServer.PrmDatabase
                                        , Environment.MachineName
                                        , true
                                        , srtc.GetAssemblyVersion(@"cyviRix.Prm.BusinessObject.dll")
                                        , srtc.GetAssemblyVersion(@"Framework.dll")
                                        , srtc.GetPRMDBVersion(servers.CacheServer.PrmDatabase));
                                }, client);
                                break;
                            }
                            catch (Exception e)
                            {
                                // The flag computed from the caught exception is passed by ref to
                                // DisposeConnection in the finally block, whose return value
                                // replaces client.
                                retryInvalidIdentityTokenException = ReplicationExceptionUtil.IsDisposeAndCloseConection(e);
                                // The task ends only when no retry follows; a retry that succeeds goes on.
                                if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                                {
                                    // The outer catch then sees terminate already set, so even if
                                    // it classifies the error as retryable and continues, the next
                                    // pass breaks at the terminate check at the top of the loop.
                                    _state = ReplicationServiceTaskState.terminate;
                                    throw;
                                }
                            }
                            finally
                            {
                                client = ReplicationUtilities.DisposeConnection(client, ref retryInvalidIdentityTokenException);
                            }
                        }
                    }

                    if (_state == ReplicationServiceTaskState.terminate)
                    {
                        break;
                    }

                    // Finishes a download that an earlier pass left incomplete, but only inside
                    // its retry window; it logs and swallows most errors itself.
                    ProcessImport(servers, cacheMachineUid, srtc);

                    if (_state == ReplicationServiceTaskState.processStart)
                    {
                        _state = ReplicationServiceTaskState.run;
                    }
                    // ProcessImport sets terminate without throwing when download is disabled,
                    // which is caught here before any waiting.
                    if (_state == ReplicationServiceTaskState.terminate)
                    {
                        break;
                    }


                    // Fetched from the master on each pass, so a changed schedule takes effect at
                    // the next wait; null means midnight.
                    DateTime? maintenanceTaskStartTime = LoadMaintenanceTaskStartTime(servers, cacheMachineUid, srtc);

                    DateTime maintenanceTaskStartDateTime = DateTime.Now;
                    // The next run is tomorrow's date at the configured time of day. Example: now
                    // 14:00 on day D with a start time of 02:00 gives D+1 02:00, 12 hours away;
                    // with a start time of 23:00 and now 01:00 it gives D+1 23:00, 46 hours away,
                    // because a time later today is never chosen.
                    DateTime nextDownloadDateTime = DateTime.Parse(maintenanceTaskStartDateTime.AddDays(1.0).ToShortDateString() + " " + (maintenanceTaskStartTime.HasValue ? maintenanceTaskStartTime.Value.ToLongTimeString() : "00:00:00.000"));

                    TimeSpan ts = nextDownloadDateTime - maintenanceTaskStartDateTime;

                    // Truncated to whole seconds; the loop below waits one second per iteration,
                    // so 12 hours means up to 43200 iterations.
                    int totalSeconds = (int)ts.TotalSeconds;
                    for (int i = 0; i < totalSeconds; i++)
                    {
                        // A signalled _runNowEvent ends the wait early and the download runs at
                        // once; the one-second timeout lets a terminate state be noticed within
                        // about a second.
                        if (_runNowEvent.WaitOne(1000, false))
                        {
                            break;
                        }
                        if (ReplicationServiceTaskState.terminate == _state)
                        {
                            // Leaves the event unsignalled when Run exits during the wait.
                            _runNowEvent.Reset();
                            return;
                        }
                    }

                    // Cleared after the wait, whether it ended by signal or by timeout, so one
                    // signal triggers at most one early download.
                    _runNowEvent.Reset();

                    StartDownload(servers, cacheMachineUid, srtc);
                }
                catch (Exception e)
                {
                    // Configuration errors, thread abort, app-domain unload and shutdown end the
                    // loop without a rethrow. Retryable SQL errors or non-fatal ones start a new
                    // pass at once, which logs in again and waits for the next scheduled time.
                    // Anything else marks terminate and propagates out of Start.
                    Util.Logging.LogError(Logger(servers), "Exception in triggering replication", e);
                    if (PRMReplicationUtil.IsExceptionOfType(e, typeof(ReplicationConfigurationException))
                        || PRMReplicationUtil.IsExceptionOfType(e, typeof(System.Threading.ThreadAbortException))
                        || PRMReplicationUtil.IsExceptionOfType(e, typeof(System.AppDomainUnloadedException))
                        || PRMReplicationUtil.IsExceptionOfType(e, typeof(ReplicationShutdownException)))
                    {
                        _state = ReplicationServiceTaskState.terminate;
                        break;
                    }
                    else if (RetryableSqlExceptionMapper.IsRetryableException(e) 
                        || !ReplicationExceptionUtil.IsFatalException(e))
                    {
                        continue;
                    }
                    _state = ReplicationServiceTaskState.terminate;
                    throw;
                }
            }
        }

        /// <summary>
        /// Performs one complete download. It returns without work when the task is terminating,
        /// when another download or import already holds processStart, or when initial replication
        /// on the cache isn't complete. Errors other than the four terminal types are logged and
        /// swallowed, and processStart is reset to run on exit.
        /// </summary>
        protected void StartDownload(PRMServerPairContext servers, Guid cacheMachineUid, ServerRuntimeContext srtc)
        {
            try
            {
                if (_state == ReplicationServiceTaskState.terminate 
                    || _state == ReplicationServiceTaskState.processStart 
                    || !IsInitalReplicationCompleted(servers, cacheMachineUid))
                {
                    return;
                }

                // Marks the download in progress so a concurrent StartDownload or ProcessImport
                // hits the guard above and returns.
                _state = ReplicationServiceTaskState.processStart;

                // Login and registration run here too, so the one-shot path from Start, which
                // skips Run, also gets them.
                Register.HandleLoginAndRegister(servers);

                if (!IsDownloadEnabled(servers, cacheMachineUid))
                {
                    _state = ReplicationServiceTaskState.terminate;
                    Util.Logging.LogMessage(Logger(servers), "Download is disabled.");
                    return;
                }

                //Get Settings
                XElement maxCompressedFileSizeElement = null;
                XElement downloadServiceProcessorElement = null;
                XElement downloadTableConfigElement = null;
                LoadMaintenanceTaskSetting(servers, cacheMachineUid, srtc, out maxCompressedFileSizeElement, out downloadServiceProcessorElement, out downloadTableConfigElement);
                // A missing or empty table config means nothing to download; the method then only
                // clears the download-file info below.
                if (downloadTableConfigElement != null
                    && downloadTableConfigElement.Elements().Count() > 0)
                {
                    string compressedFileName = string.Empty;
                    string compressData = string.Empty;
                    //ExportData
                    SaveDownloadFileInfo(servers, cacheMachineUid, null);
                    // Before exporting, an empty file list is written to the cache's download-file
                    // info, since a null element is stored as an empty string. ExportData hands
                    // back an XML list of the files produced and the content of one of them
                    // inline.
                    ExportData(servers, cacheMachineUid, srtc
                        , maxCompressedFileSizeElement
                        , downloadServiceProcessorElement
                        , downloadTableConfigElement
                        , out compressedFileName
                        , out compressData);

                    if (!string.IsNullOrEmpty(compressedFileName)
                        && compressedFileName.StartsWith("<file")
                        && !string.IsNullOrEmpty(compressData))
                    {
                        XElement compressedFileNameElement = XElement.Parse(compressedFileName);
                        // bool.TrueString is "True", so this picks the first child file element
                        // whose Processed attribute is exactly "True", and the inline data is
                        // saved under that element's name.
                        string xPath = string.Format("file[@Processed=\"{0}\"]", bool.TrueString);
                        XElement fileElement = compressedFileNameElement.XPathSelectElement(xPath);

                        if (fileElement != null)
                        {
                            // The inline content is stored under this name and the full list is
                            // recorded before LoadFile fetches every file not marked Processed;
                            // ImportData runs only after all of these, so it sees the whole
                            // fetched set.
                            string fileName = fileElement.GetAttributeValue("name", string.Empty);
                            //  Save Data
                            SaveData(servers, cacheMachineUid, fileName, compressData);
                            //  Save File Info
                            SaveDownloadFileInfo(servers, cacheMachineUid, compressedFileNameElement);

                            //  LoadFile
                            LoadFile(servers, cacheMachineUid, downloadServiceProcessorElement, compressedFileNameElement);
                            //  Import Data
                            ImportData(servers, cacheMachineUid, downloadServiceProcessorElement, downloadTableConfigElement);
                        }
                    }
                }
                // Runs at the end of a pass that threw nothing, whether or not any file was
                // imported; an exception above skips it and leaves the stored info for
                // ProcessImport to read.
                DeleteDownloadFileInfo(servers, cacheMachineUid);

            }
            catch (Exception e)
            {
                Util.Logging.LogError(Logger(servers), "Exception in ProcessImport", e);
                // Only these four types are rethrown; all other exceptions end the download after
                // logging, leaving the saved download-file info in place.
                if (PRMReplicationUtil.IsExceptionOfType(e, typeof(ReplicationConfigurationException))
                    || PRMReplicationUtil.IsExceptionOfType(e, typeof(System.Threading.ThreadAbortException))
                    || PRMReplicationUtil.IsExceptionOfType(e, typeof(System.AppDomainUnloadedException))
                    || PRMReplicationUtil.IsExceptionOfType(e, typeof(ReplicationShutdownException)))
                {
                    _state = ReplicationServiceTaskState.terminate;
                    throw;
                }
            }

            // Also runs after a swallowed exception, so a failed download doesn't leave
            // processStart set and block every later StartDownload and ProcessImport.
            if (_state == ReplicationServiceTaskState.processStart)
            {
                _state = ReplicationServiceTaskState.run;
            }
        }

        /// <summary>
        /// Asks the master for the scheduled start time for this cache machine, with the version
        /// check first on the same channel. Returns null if the master supplies none, or if all
        /// five attempts fail without a rethrow.
        /// </summary>
        protected DateTime? LoadMaintenanceTaskStartTime(PRMServerPairContext servers, Guid cacheMachineUid, ServerRuntimeContext srtc)
        {
            DateTime? startTime = null;
            bool retryInvalidIdentityTokenException = false;

            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI);

                    // As in ExportData and LoadMaintenanceTaskSetting, the version check precedes
                    // the real request on the same channel within each attempt.
                    WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                    {
                        service.DoVersionCheck(servers.MasterServer.PrmDatabase
                            , Environment.MachineName
                            , true
                            , srtc.GetAssemblyVersion(@"cyviRix.Prm.BusinessObject.dll")
                            , srtc.GetAssemblyVersion(@"Framework.dll")
                            , srtc.GetPRMDBVersion(servers.CacheServer.PrmDatabase));
                    }, client);

                    WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                    {
                        service.LoadMaintenanceTaskStartTime(servers.MasterServer.PrmDatabase
                            , Environment.MachineName
                            , cacheMachineUid
                            , out startTime);
                    }, client);
                    break;
                }
                catch (Exception e)
                {
                    retryInvalidIdentityTokenException = ReplicationExceptionUtil.IsDisposeAndCloseConection(e);
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref retryInvalidIdentityTokenException);
                }
            }
            return startTime;
        }

        /// <summary>
        /// Fetches three XML settings strings from the master and parses each only when it starts
        /// with its expected root tag; anything else leaves that output null. The table config is
        /// then passed through LoadDownloadSetting on the cache side, so a null from there also
        /// makes callers skip the download.
        /// </summary>
        protected void LoadMaintenanceTaskSetting(PRMServerPairContext servers, Guid cacheMachineUid, ServerRuntimeContext srtc, out XElement maxCompressedFileSizeElement, out XElement downloadProcessorElement, out XElement downloadTableConfigElement)
        {
            maxCompressedFileSizeElement = null;
            downloadProcessorElement = null;
            downloadTableConfigElement = null;

            string MaxCompressedFileSize = string.Empty;
            string DownloadProcessor = string.Empty;
            string DownloadTableConfig = string.Empty;

            bool retryInvalidIdentityTokenException = false;

            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI);

                    WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                    {
                        service.DoVersionCheck(servers.MasterServer.PrmDatabase
                            , Environment.MachineName
                            , true
                            , srtc.GetAssemblyVersion(@"cyviRix.Prm.BusinessObject.dll")
                            , srtc.GetAssemblyVersion(@"Framework.dll")
                            , srtc.GetPRMDBVersion(servers.CacheServer.PrmDatabase));
                    }, client);

                    WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                    {
                        service.LoadMaintenanceTaskSetting(servers.MasterServer.PrmDatabase
                            , Environment.MachineName
                            , cacheMachineUid
                            , out MaxCompressedFileSize
                            , out DownloadProcessor
                            , out DownloadTableConfig);
                    }, client);
                    break;
                }
                catch (Exception e)
                {
                    retryInvalidIdentityTokenException = ReplicationExceptionUtil.IsDisposeAndCloseConection(e);
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref retryInvalidIdentityTokenException);
                }
            }

            // StartsWith is only a shape check before XElement.Parse; a string that starts
            // correctly but is malformed still makes Parse throw.
            if (!string.IsNullOrEmpty(MaxCompressedFileSize)
                    && MaxCompressedFileSize.StartsWith("<tables"))
            {
                maxCompressedFileSizeElement = XElement.Parse(MaxCompressedFileSize);
            }

            if (!string.IsNullOrEmpty(DownloadProcessor)
                && DownloadProcessor.StartsWith("<Processors"))
            {
                downloadProcessorElement = XElement.Parse(DownloadProcessor);
            }

            if (!string.IsNullOrEmpty(DownloadTableConfig)
                && DownloadTableConfig.StartsWith("<tables"))
            {
                // The master's table list is sent to the cache database, and the element kept is
                // whatever the cache returns, not the master's original.
                downloadTableConfigElement = LoadDownloadSetting(servers, cacheMachineUid, XElement.Parse(DownloadTableConfig));
            }
        }

        /// <summary>
        /// Sends the table config to the cache database through a local ReplicationUtilities and
        /// returns its reply parsed, or null when the reply is empty or doesn't start with
        /// "&lt;tables". Unlike the other cache calls here it has no retry loop, so any failure
        /// propagates at once.
        /// </summary>
        protected XElement LoadDownloadSetting(PRMServerPairContext servers, Guid cacheMachineUid, XElement downloadTableConfigElement)
        {
            XElement updatedDownloadTableConfigElement = null;

            string downloadSetting = string.Empty;

            using (ReplicationUtilities repUtilities = new ReplicationUtilities())
            {
                repUtilities.LoadDownloadSetting(servers.CacheServer.PrmDatabase
                    , Environment.MachineName
                    , cacheMachineUid
                    , downloadTableConfigElement.ToString()
                    , out downloadSetting);
            }

            if (!string.IsNullOrEmpty(downloadSetting)
                    && downloadSetting.StartsWith("<tables"))
            {
                updatedDownloadTableConfigElement = XElement.Parse(downloadSetting);
            }

            return updatedDownloadTableConfigElement;
        }

        /// <summary>
        /// Returns the value attribute of the MaxSize child whose Sequence equals sequence, else
        /// 512000. Example: sequence 1 with a MaxSize element carrying Sequence="1" and
        /// value="256000" gives 256000; with no matching element, 512000.
        /// </summary>
        protected int GetCompressedFileSize(int sequence, XElement maxCompressedFileSizeElement)
        {
            int zipFileSize = 512000;
            string xPath = string.Format("MaxSize[@Sequence=\"{0}\"]", sequence);
            XElement maxSizeElement = maxCompressedFileSizeElement.XPathSelectElement(xPath);
            if (maxSizeElement != null)
            {
                zipFileSize = maxSizeElement.GetAttributeValue<int>("value", 512000);
            }
            return zipFileSize;
        }

        /// <summary>
        /// Asks the master to export the configured tables, passing zipFileSize and the processor
        /// settings, and returns the file list XML and one file's data. Both outputs are empty
        /// strings when any of the three settings is null or when all attempts end without a
        /// rethrow.
        /// </summary>
        protected void ExportData(PRMServerPairContext servers, Guid cacheMachineUid, ServerRuntimeContext srtc
            , XElement maxCompressedFileSizeElement
            , XElement downloadProcessorElement
            , XElement downloadTableConfigElement
            , out string compressedFileName
            , out string compressData)
        {
            compressedFileName = string.Empty;
            compressData = string.Empty;

            if (maxCompressedFileSizeElement == null || downloadProcessorElement == null || downloadTableConfigElement == null)
            {
                return;
            }

            // Created with faultedHandler for both of its handlers and disposed when the export
            // ends; faultedHandler throws ReplicationShutdownException, which the callers treat as
            // terminal when it reaches them.
            using (WCFChannelOperationContext context = new WCFChannelOperationContext(faultedHandler, faultedHandler))
            {
                bool faulted = false;
                int zipFileSize = 512000;

                string fileToDownload = string.Empty;
                string data = string.Empty;
                bool retryInvalidIdentityTokenException = false;

                //  Retry the Export Data with smaller Zip File Size if interrupted by communication exception/time out
                for (int retryCount = 0; retryCount < 5; retryCount++)
                {
                    WCFClientChannel<IReplicationUtilities> client = null;
                    try
                    {
                        // The size is chosen on the first attempt and again after an attempt
                        // flagged as faulted; other failed attempts keep the previous size.
                        // Example: a fault on attempt 0 leads attempt 1 to use the MaxSize with
                        // Sequence 1.
                        if (retryCount == 0 | faulted)
                        {
                            zipFileSize = GetCompressedFileSize(retryCount, maxCompressedFileSizeElement);
                        }

                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI);

                        WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                        {
                            service.DoVersionCheck(servers.MasterServer.PrmDatabase
                                , Environment.MachineName
                                , true
                                , srtc.GetAssemblyVersion(@"cyviRix.Prm.BusinessObject.dll")
                                , srtc.GetAssemblyVersion(@"Framework.dll")
                                , srtc.GetPRMDBVersion(servers.CacheServer.PrmDatabase));
                        }, client);


                        WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                        {
                            service.ExportData(servers.MasterServer.PrmDatabase
                                , Environment.MachineName
                                , cacheMachineUid
                                , downloadTableConfigElement.ToString()
                                , zipFileSize
                                , downloadProcessorElement.ToString()
                                , out fileToDownload
                                , out data);
                        }, client);
                        break;
                    }
                    catch (Exception e)
                    {
                        retryInvalidIdentityTokenException = ReplicationExceptionUtil.IsDisposeAndCloseConection(e);
                        // The test is inverted from the other loops: a true result rethrows.
                        // faulted goes in by ref and is read by the next attempt's size choice.
                        if (ReplicationExceptionUtil.IsCommunicationFaultedException(e, retryCount, ref faulted))
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        client = ReplicationUtilities.DisposeConnection(client, ref retryInvalidIdentityTokenException);
                    }
                }
                // The results pass through locals because anonymous methods cannot capture out
                // parameters; they are copied to the outputs only after the loop.
                compressedFileName = fileToDownload;
                compressData = data;
            }
        }

        /// <summary>
        /// Stores compressed data for one file in the cache database and does nothing when
        /// compressData is null or empty; each of up to five attempts uses a fresh
        /// ReplicationUtilities.
        /// </summary>
        protected void SaveData(PRMServerPairContext servers, Guid cacheMachineUid, string compressedFileName, string compressData)
        {
            if (!string.IsNullOrEmpty(compressData))
            {
                for (int retryCount = 0; retryCount < 5; retryCount++)
                {
                    try
                    {
                        using (ReplicationUtilities repUtilities = new ReplicationUtilities())
                        {
                            repUtilities.SaveFile(servers.CacheServer.PrmDatabase
                                , Environment.MachineName
                                , cacheMachineUid
                                , compressedFileName
                                , compressData);
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the cache-side import with the processor and table settings as XML text; both
        /// elements must be non-null because ToString is called on each.
        /// </summary>
        protected void ImportData(PRMServerPairContext servers, Guid cacheMachineUid, XElement downloadProcessorElement, XElement downloadTableConfigElement)
        {
            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                try
                {
                    using (ReplicationUtilities repUtilities = new ReplicationUtilities())
                    {
                        repUtilities.ImportData(servers.CacheServer.PrmDatabase
                            , Environment.MachineName
                            , cacheMachineUid
                            , downloadProcessorElement.ToString()
                            , downloadTableConfigElement.ToString());
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Downloads each listed file not yet marked Processed from the master into the cache,
        /// records progress after every file, tells the master to delete the set once all are
        /// processed, and finally has the cache extract the files. A file element with no Processed
        /// attribute counts as unprocessed.
        /// </summary>
        protected void LoadFile(PRMServerPairContext servers, Guid cacheMachineUid, XElement downloadProcessorElement, XElement compressedFileNameElement)
        {
            List<XElement> compressedFileElements = compressedFileNameElement.Elements().Where(s => !s.GetAttributeValue<bool>("Processed", false)).ToList();

            if (compressedFileElements != null && compressedFileElements.Count() > 0)
            {
                bool retryInvalidIdentityTokenException = false;

                // Because the list is saved after each file, a run interrupted midway leaves the
                // finished files marked Processed, and a later call from ProcessImport fetches
                // only the rest.
                foreach (XElement compressedFileElement in compressedFileElements)
                {
                    string fileName = compressedFileElement.GetAttributeValue("name", string.Empty);
                    // An element without a name is skipped and stays unprocessed, which also keeps
                    // the All test below false, so the master's copy isn't deleted.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        string data = string.Empty;
                        for (int retryCount = 0; retryCount < 5; retryCount++)
                        {
                            WCFClientChannel<IReplicationUtilities> client = null;
                            try
                            {
                                client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI);

                                WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                                {
                                    service.LoadFile(servers.MasterServer.PrmDatabase
                                        , Environment.MachineName
                                        , cacheMachineUid
                                        , fileName
                                        , out data);
                                }, client);
                                break;
                            }
                            catch (Exception e)
                            {
                                retryInvalidIdentityTokenException = ReplicationExceptionUtil.IsDisposeAndCloseConection(e);
                                if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                                {
                                    throw;
                                }
                            }
                            finally
                            {
                                client = ReplicationUtilities.DisposeConnection(client, ref retryInvalidIdentityTokenException);
                            }
                        }

                        // The file is saved under the master's name before its element is marked
                        // Processed, so a failure in SaveData leaves it unprocessed for a later
                        // attempt.
                        SaveData(servers, cacheMachineUid, fileName, data);

                        //  Change the Processed attribute in the XML
                        compressedFileElement.SetAttributeValue<bool>("Processed", true, true);
                        //  Update the DownloadFileInfo in the cache machine
                        SaveDownloadFileInfo(servers, cacheMachineUid, compressedFileNameElement);
                    }
                }
            }

            //  The set has been under DownloadFileInfo table at both database and cache
            if (compressedFileNameElement.Elements().All(s => s.GetAttributeValue<bool>("Processed", false)))
            {
                // Reached only when every file element is Processed; All is also true for a list
                // with no children. The whole list XML is sent to the master's DeleteFile.
                string tableToProcess = compressedFileNameElement.ToString();

                bool retryInvalidIdentityTokenException = false;

                for (int retryCount = 0; retryCount < 5; retryCount++)
                {
                    WCFClientChannel<IReplicationUtilities> client = null;
                    try
                    {
                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI);

                        WCFConnectionCache.Invoke(delegate (IReplicationUtilities service)
                        {
                            service.DeleteFile(servers.MasterServer.PrmDatabase
                                , Environment.MachineName
                                , cacheMachineUid
                                , tableToProcess);
                        }, client);
                        break;
                    }
                    catch (Exception e)
                    {
                        retryInvalidIdentityTokenException = ReplicationExceptionUtil.IsDisposeAndCloseConection(e);
                        if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        client = ReplicationUtilities.DisposeConnection(client, ref retryInvalidIdentityTokenException);
                    }
                }
            }

            // Extraction on the cache runs whether or not the master copy was deleted, passing the
            // processor settings and the current list with its Processed flags.
            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                try
                {
                    using (ReplicationUtilities repUtilities = new ReplicationUtilities())
                    {
                        //  Run ServiceProcessor in PRMReplicationSetting.xml
                        repUtilities.ExtractFile(servers.CacheServer.PrmDatabase
                            , Environment.MachineName
                            , cacheMachineUid
                            , downloadProcessorElement.ToString()
                            , compressedFileNameElement.ToString());
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Clears this machine's download-file info in the cache database, in up to five attempts.
        /// </summary>
        protected void DeleteDownloadFileInfo(PRMServerPairContext servers, Guid cacheMachineUid)
        {
            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                try
                {
                    using (ReplicationUtilities repUtilities = new ReplicationUtilities())
                    {
                        repUtilities.DeleteDownloadFileInfo(servers.CacheServer.PrmDatabase
                            , Environment.MachineName
                            , cacheMachineUid);
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored download start time and file list from the cache database. The list is
        /// parsed only when it starts with "&lt;files"; otherwise compressedFileNameElement stays
        /// null.
        /// </summary>
        protected void LoadDownloadFileInfo(PRMServerPairContext servers, Guid cacheMachineUid, out DateTime? downloadStartDateTime, out XElement compressedFileNameElement)
        {
            downloadStartDateTime = null;
            compressedFileNameElement = null;

            string compressedFileName = string.Empty;

            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                try
                {
                    using (ReplicationUtilities repUtilities = new ReplicationUtilities())
                    {
                        repUtilities.LoadDownloadFileInfo(servers.CacheServer.PrmDatabase
                            , Environment.MachineName
                            , cacheMachineUid
                            , out downloadStartDateTime
                            , out compressedFileName);
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
            }

            if (!string.IsNullOrEmpty(compressedFileName) && compressedFileName.StartsWith("<files"))
            {
                compressedFileNameElement = XElement.Parse(compressedFileName);
            }
        }

        /// <summary>
        /// Writes the file list XML to the cache's download-file info; a null element writes an
        /// empty string, which StartDownload does before exporting.
        /// </summary>
        protected void SaveDownloadFileInfo(PRMServerPairContext servers, Guid cacheMachineUid, XElement compressedFileNameElement)
        {
            string fileNamesToBeProcessed = string.Empty;
            if (compressedFileNameElement != null)
            {
                fileNamesToBeProcessed = compressedFileNameElement.ToString();
            }

            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                try
                {
                    using (ReplicationUtilities repUtilities = new ReplicationUtilities())
                    {
                        repUtilities.UpdateDownloadFileInfo(servers.CacheServer.PrmDatabase
                            , Environment.MachineName
                            , cacheMachineUid
                            , fileNamesToBeProcessed);
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Resumes a download that an earlier run left unfinished. It reads the saved start time
        /// and file list and acts only while the current UTC time lies in the second half of the
        /// retry interval after that start. It then refetches unprocessed files created in that
        /// window, imports if matching .fmt or .dat files exist, deletes those files and clears the
        /// download-file info; state guards and error handling match StartDownload.
        /// </summary>
        protected void ProcessImport(PRMServerPairContext servers, Guid cacheMachineUid, ServerRuntimeContext srtc)
        {
            try
            {
                if (_state == ReplicationServiceTaskState.terminate 
                    || _state == ReplicationServiceTaskState.processStart 
                    || !IsInitalReplicationCompleted(servers, cacheMachineUid))
                {
                    return;
                }

                _state = ReplicationServiceTaskState.processStart;

                Register.HandleLoginAndRegister(servers);

                if (!IsDownloadEnabled(servers, cacheMachineUid))
                {
                    _state = ReplicationServiceTaskState.terminate;
                    Util.Logging.LogMessage(Logger(servers), "Download is disabled.");
                    return;
                }

                //Get Settings
                XElement maxCompressedFileSizeElement = null;
                XElement downloadServiceProcessorElement = null;
                XElement downloadTableConfigElement = null;
                LoadMaintenanceTaskSetting(servers, cacheMachineUid, srtc, out maxCompressedFileSizeElement, out downloadServiceProcessorElement, out downloadTableConfigElement);
                if (downloadTableConfigElement != null
                    && downloadTableConfigElement.Elements().Count() > 0)
                {
                    // Default for file elements without CreationTimeUtc; being far in the past, it
                    // keeps such elements out of the window test below.
                    DateTime invalidDate = DateTime.Parse("1980/01/01");
                    DateTime currentDateTimeUtc = DateTime.UtcNow;
                    // Interval in hours: 2 unless the processor settings give
                    // RetryDownloadFailureInterval.
                    int retryInterval = downloadServiceProcessorElement.GetAttributeValue("RetryDownloadFailureInterval", 2);

                    DateTime? downloadStartDateTime = null;
                    XElement compressedFileNameElement = null;

                    LoadDownloadFileInfo(servers, cacheMachineUid, out downloadStartDateTime, out compressedFileNameElement);

                    if (downloadStartDateTime.HasValue)
                    {
                        string exportDirectoryName = ReplicationConfigUtil.GetExportDirectoryName(Environment.MachineName);
                        
                        // Example: a download started at 10:00 with interval 2 gives a window from
                        // 11:00 up to but not including 12:00; with interval 3 it is 11:30 to
                        // 13:00, since dividing by 2.0 keeps the half hour. Before or after the
                        // window nothing is done and the saved info is kept.
                        DateTime startRetryDateTime = downloadStartDateTime.Value.AddHours(retryInterval / 2.0);
                        DateTime endRetryDateTime = downloadStartDateTime.Value.AddHours(retryInterval);

                        // The stored start time is compared directly with DateTime.UtcNow, so the
                        // window lines up only if that time is stored in UTC.
                        if (currentDateTimeUtc >= startRetryDateTime
                            && currentDateTimeUtc < endRetryDateTime)
                        {
                            if (compressedFileNameElement != null)
                            {
                                // LoadFile runs only if some unprocessed file was created inside
                                // the same window, so older unprocessed entries alone don't
                                // trigger a refetch.
                                if (compressedFileNameElement.Elements().Any(s => !s.GetAttributeValue("Processed", false)
                                    && (s.GetAttributeValue("CreationTimeUtc", invalidDate) >= startRetryDateTime
                                    && s.GetAttributeValue("CreationTimeUtc", invalidDate) < endRetryDateTime)))
                                {
                                    LoadFile(servers, cacheMachineUid, downloadServiceProcessorElement, compressedFileNameElement);
                                }
                            }

                            // Files in this machine's export directory count only when their
                            // extension is exactly .fmt or .dat, compared case-sensitively, and
                            // their creation time falls in the window.
                            DirectoryInfo exportDir = new DirectoryInfo(exportDirectoryName);
                            if (exportDir.GetFiles("*.*").ToList().Any(s => (Path.GetExtension(s.FullName).Equals(@".fmt")
                                    || Path.GetExtension(s.FullName).Equals(@".dat"))
                                    && (s.CreationTimeUtc >= startRetryDateTime
                                    && s.CreationTimeUtc < endRetryDateTime)))
                            {
                                ImportData(servers, cacheMachineUid, downloadServiceProcessorElement, downloadTableConfigElement);
                            }

                            //  Delete the leftovers under export directory
                            List<string> leftOverFileNames = exportDir.GetFiles("*.*").Where(s => (Path.GetExtension(s.FullName).Equals(@".fmt")
                                || Path.GetExtension(s.FullName).Equals(@".dat"))
                                && (s.CreationTimeUtc >= startRetryDateTime
                                && s.CreationTimeUtc < endRetryDateTime)).Select(s => s.FullName).ToList();

                            // The same files that would trigger the import are deleted whether or
                            // not ImportData ran, and the download-file info is cleared so this
                            // set isn't resumed again.
                            ReplicationConfigUtil.DeleteFile(leftOverFileNames, Logger(servers));

                            DeleteDownloadFileInfo(servers, cacheMachineUid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Util.Logging.LogError(Logger(servers), "Exception in ProcessImport", e);
                if (PRMReplicationUtil.IsExceptionOfType(e, typeof(ReplicationConfigurationException))
                    || PRMReplicationUtil.IsExceptionOfType(e, typeof(System.Threading.ThreadAbortException))
                    || PRMReplicationUtil.IsExceptionOfType(e, typeof(System.AppDomainUnloadedException))
                    || PRMReplicationUtil.IsExceptionOfType(e, typeof(ReplicationShutdownException)))
                {
                    _state = ReplicationServiceTaskState.terminate;
                    throw;
                }
            }

            if (_state == ReplicationServiceTaskState.processStart)
            {
                _state = ReplicationServiceTaskState.run;
            }
        }

        /// <summary>
        /// Reports whether initial replication has finished for this cache machine, using
        /// IsGlobalReplicationComplete on the cache database. Returns false if all five attempts
        /// fail without a rethrow, which makes StartDownload and ProcessImport skip their work.
        /// </summary>
        protected bool IsInitalReplicationCompleted(PRMServerPairContext servers, Guid cacheMachineUid)
        {
            bool isInitialReplicationCompleted = false;

            for (int retryCount = 0; retryCount < 5; retryCount++)
            {
                try
                {
                    using (ReplicationUtilities repUtilities = new ReplicationUtilities())
                    {
                        isInitialReplicationCompleted = repUtilities.IsGlobalReplicationComplete(servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid);
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (!ReplicationExceptionUtil.HandleRetry(e, retryCount))
                    {
                        throw;
                    }
                }
            }

            return isInitialReplicationCompleted;
        }

        /// <summary>
        /// Handles channel faults during ExportData: reads the session id and remote address from
        /// the channel, uses "N/A" for anything missing, logs the message and then always throws
        /// ReplicationShutdownException. A sender of another type makes the cast throw, which is
        /// swallowed, as are logging failures, so the throw is always reached.
        /// </summary>
        private void faultedHandler(object sender, EventArgs e)
        {
            string sessionId = string.Empty;
            string remoteAddress = string.Empty;
            try
            {
                if (sender != null)
                {
                    sessionId = ((IContextChannel)sender).SessionId;

                    EndpointAddress endpointAddress = ((IContextChannel)sender).RemoteAddress;
                    if (endpointAddress != null)
                    {
                        remoteAddress = endpointAddress.Uri.ToString();
                    }
                }
            }
            catch { }

            string errorMessage = string.Format(@"Request channel ({0}, {1}) faulted or closed."
                , (!string.IsNullOrEmpty(sessionId) ? sessionId : @"N/A")
                , (!string.IsNullOrEmpty(remoteAddress) ? remoteAddress : @"N/A"));

            try
            {
                // Logs through the application-wide logger because the handler has no server pair
                // to pass to Logger.
                log4net.ILog logger = Util.Logging.MyAppLogger;

                Util.Logging.LogMessage(logger, errorMessage);
            }
            catch { }

            throw new ReplicationShutdownException(errorMessage);
        }
    }
}
