/*
 * Applies merge items to the local cache database and records each item's outcome in the
 * replication queue. It also fetches merge, reference and object XML either from the master server
 * over WCF (upload) or from the local cache database. Each remote fetch runs in a loop of up to
 * five attempts: it gets a cached client for the master URI, runs DoVersionCheck, then makes the
 * data call, and breaks on success. ReplicationExceptionUtil decides whether a failure is retried
 * or rethrown, and the finally block hands the client and the close flag to
 * ReplicationUtilities.DisposeConnection. The methods share the inherited _servers/Servers,
 * _format, _dbContext, ProcessStartDateTime and StatusToPostIfFails members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.Util;
using cyviRix.FrameworkBO.Replication;
using cyviRix.Framework.Replication;
using cyviRix.Framework.Xml;
using cyviRix.Framework.Util;
using cyviRix.Framework.Net;
using Neo.Core.Util;
using log4net;
using ApplicationServer.Interfaces;


namespace cyviRix.Framework.Replication
{
    public abstract partial class ReplicationDataRetriever : IReplicationDataRetriever
	{
        #region Update Merge Items
        /// <summary>
        /// Update Merge Item To CacheDB
        /// Function does the following before applying it
        /// - Generates DB Commands to CacheDB (where Master Record = Master Merge Item)
        /// - Logs any exceptions to DB
        /// </summary>
        /// <param name="mergeElementToProcess">List of Merge Items</param>
        protected void ApplyMergeItemToDB
            (Guid cacheMachineUid, bool isUpload,
            List<XmlElement> mergeElementToProcess)
        {
            // Do nothing if the merge element is null or no elements in the list
            if (mergeElementToProcess == null || mergeElementToProcess.Count <= 0)
                return;

            // ApplyDeleteOrMerge receives this list. Whatever Guids it holds afterwards decide
            // which items are recorded as done, and the rest count as not applied.
            List<Guid> lstReplicationQueueUidProcessed = new List<Guid>();
            // The exception is held rather than rethrown at once, so the items that were applied
            // can be recorded before it is thrown at the end of the method.
            Exception exceptionObj = null;
            string errorSummaryXml = string.Empty;
            try
            {
                // Construct Merge Item data
                string mergeElements = mergeElementToProcess
                    .Select(s => "\t\t" + s.OuterXml + "\r\n")
                    .Aggregate((current, next) => current + next);
                // Wraps the items as root/MergeItem, the same shape GenerateMergeXML builds. For
                // items A and B the result is
                // "<root>\r\n\t<MergeItem>\t\tA\r\n\t\tB\r\n\t</MergeItem>\r\n</root>". The
                // unseeded Aggregate would throw on an empty list, but the guard at the top
                // returns before that.
                mergeElements = string.Format("<{0}>\r\n\t<{1}>{2}\t</{1}>\r\n</{0}>", 
                                                            new object[] { "root", "MergeItem", mergeElements });

                using (ReplicationUtilities repUtility = new ReplicationUtilities())
                {
                    // Runs against the cache server's database, tagged with this machine's name,
                    // whatever the direction given by isUpload.
                    repUtility.ApplyDeleteOrMerge(_servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid,
                        isUpload, mergeElements, lstReplicationQueueUidProcessed, out errorSummaryXml);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from building the XML or from the database call, is kept
                // here and logged with the concrete type name.
                exceptionObj = ex;
                Framework.Util.Logging.LogError(this.Logger,
                                 string.Format("Error occurs in {0}", this.GetType().ToString()), ex);
            }

            // Starts as the whole input. It stays that way when no queue Guid was reported, and
            // the failure path below relies on that.
            var successfulElementToProcess = mergeElementToProcess;
            //Record only the merged items that were processed
            if (lstReplicationQueueUidProcessed.Count() > 0)
            {
                // Joins each element's ReplicationQueueUid attribute (Guid.Empty if it does not
                // parse) to the processed Guids, keeping the input order. For items with u1, u2
                // and u3 and processed {u1, u3}, only the u1 and u3 items are recorded, with an
                // empty exception, so as Done. A Guid listed twice yields its element twice.
                successfulElementToProcess = mergeElementToProcess
                    .Join(lstReplicationQueueUidProcessed,
                        s => _format.TryParse(s.GetAttribute("ReplicationQueueUid"), out Guid outQueueUid) ? outQueueUid : Guid.Empty,
                        t => t,
                        (s, t) => s)
                    .ToList();

                //Record each item that successfully applied to cacheDb
                this.RecordDeleteOrMergeChangesComplete(cacheMachineUid, isUpload, string.Empty, successfulElementToProcess);
            }

            // Failure path: the items not yet recorded as done are recorded as failed, then the
            // saved exception is thrown.
            if(exceptionObj != null)
            {
                // The Done items are subtracted only when a strict subset was applied. Elements
                // are compared by their OuterXml text, so for three items with two applied, only
                // the third is recorded as failed.
                if (successfulElementToProcess != null && successfulElementToProcess.Count() > 0
                    && successfulElementToProcess.Count() < mergeElementToProcess.Count())
                {
                    //find out Exception results from merge items
                    successfulElementToProcess = mergeElementToProcess
                        .Except(successfulElementToProcess, 
                                (s, t) => s.OuterXml.Equals(t.OuterXml)).ToList();
                }

                // Covers the case where processed Guids were reported but none matched an
                // element's ReplicationQueueUid. The join then gives an empty list, so the whole
                // input is recorded as failed.
                if (successfulElementToProcess == null || successfulElementToProcess.Count() <= 0)
                    successfulElementToProcess = mergeElementToProcess;

                //Record each item that faild/cancled to apply to cacheDb
                this.RecordDeleteOrMergeChangesComplete(cacheMachineUid, isUpload, exceptionObj.ToString(), successfulElementToProcess);

                //Throw out Exception AFTER save processed changes
                throw exceptionObj;
            }
        }

        #endregion

        #region Generate Merge Xml

        /// <summary>
        /// Generate Merge XML
        /// - Retrieves Merge Info from Central Server
        /// - Logs any anomalies
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="objectValue"></param>
        /// <returns></returns>
        protected string GenerateMergeXML
            (Guid cacheMachineUid, bool isUpload,
            string tableName, object objectValue, long lastSyncReceivedAnchor)
        {
            // Retrieve From Central Server, the merge xml item
            string mergeElement = this.LoadMergeItemXML(cacheMachineUid, isUpload, tableName, objectValue);

            // LoadMergeItemXML returns an empty string when it got nothing back. The caller then
            // receives that empty value instead of merge XML and has to check for it.
            if (string.IsNullOrEmpty(mergeElement))
            {
                Framework.Util.Logging.LogError
                    (this.Logger,
                    string.Format("Unable to locate merge info of '{0}', '{1}' ",
                    new object[] { tableName, objectValue }));

                // Do not proceed, since not going to be able to merge
                return mergeElement;
            }

            // The master's reply is parsed so its root/object elements can be rewrapped as
            // root/MergeItem. LoadXml throws XmlException on malformed text, and the unseeded
            // Aggregate throws InvalidOperationException when there is no root/object element.
            // Both reach the caller.
            XmlDocument mergeDocument = new XmlDocument();
            try
            {
                mergeDocument.LoadXml(mergeElement);
                mergeElement = string.Format("<{0}>\r\n\t<{1}>{2}\t</{1}>\r\n</{0}>",
                                                            new object[] { "root", "MergeItem", mergeDocument.SelectNodes("root/object")
                                                            .OfType<XmlElement>()
                                                            .Select(s => "\t\t" + s.OuterXml + "\r\n")
                                                            .Aggregate((current, next) => current + next)});

            }
            finally
            {
                // Only clears the local reference; an exception from the try still propagates.
                mergeDocument = null;
            }

            return mergeElement;
        }

        #endregion

        #region PRM Network Calls (Use Cached Connection for optimisation)

        /// <summary>
        /// Retrieves a SQL object based on failed to Restore/Commit object
        /// </summary>
        /// <param name="cacheMachineUid"></param>
        /// <param name="isUpload"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="objectValue"></param>
        /// <param name="lastSyncReceivedAnchor"></param>
        /// <returns></returns>
        protected string RetrieveReferencedToFailedCommit
            (Guid cacheMachineUid, bool isUpload,
            string tableName, string columnName, object objectValue,
            long lastSyncReceivedAnchor)
        {
            // Stays empty when every attempt fails but HandleRetry keeps allowing retries, because
            // the loop then ends without a value.
            string value = string.Empty;
            // Declared outside the loop, so it carries from one attempt to the next.
            // DisposeConnection takes it by ref and may change it.
            bool closeConnection = false;
            const int RETRY_NUMBER = 5;

            // primaryCount runs 0 to 4 and is passed to HandleRetry, which decides whether another
            // attempt is allowed.
            for (int primaryCount = 0; primaryCount < RETRY_NUMBER; primaryCount++)
            {
                // Reset on each attempt. It stays null on the local branch, so DisposeConnection
                // receives null there.
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    // Upload reads from the master server through WCF; otherwise
                    // ReplicationUtilities is used directly against the cache server's database.
                    if (isUpload)
                    {
                        // The context is read inside the try, so a missing context goes through
                        // the same HandleRetry decision as a network failure.
                        var srtc = ServerRuntimeContext.CurrentRuntimeContext;

                        // >> To Get rid of FxCop NullPointerException
                        if (srtc == null)
                            throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");


                        // The client comes from WCFConnectionCache keyed by the master URI and is
                        // handed back through DisposeConnection in the finally block.
                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(Servers.MasterServer.GetURI);
                        // The version check runs on the same client before every data call. It
                        // sends both assembly versions and the cache database's schema version, so
                        // a mismatch fails the attempt before any data is read.
                        WCFConnectionCache.Invoke<IReplicationUtilities>
                            (delegate(IReplicationUtilities service)
                            {
                                service.DoVersionCheck
                                    (Servers.MasterServer.PrmDatabase, Environment.MachineName, true,
                                    srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                                    srtc.GetAssemblyVersion("Framework.dll"),
                                    srtc.GetPRMDBVersion(Servers.CacheServer.PrmDatabase));
                            }, client);

                        // Asks the master for the referenced key value of columnName in tableName
                        // for objectValue, bounded by lastSyncReceivedAnchor.
                        value = WCFConnectionCache.Invoke<IReplicationUtilities, string>
                            (delegate(IReplicationUtilities service)
                            { return service.GetReferencedKeyValue(Servers.MasterServer.PrmDatabase, Environment.MachineName,
                                cacheMachineUid, tableName, columnName, objectValue, lastSyncReceivedAnchor); }, client);
                    }
                    else
                    {
                        // >> Do not use connection cache for local connection
                        using (var repUtility = new ReplicationUtilities())
                        {
                            value = repUtility.GetReferencedKeyValue(Servers.CacheServer.PrmDatabase, Environment.MachineName,
                                cacheMachineUid, tableName, columnName, objectValue, lastSyncReceivedAnchor);
                        }
                    }

                    // Leaves the loop on success; the finally block still runs and disposes the
                    // client.
                    break;
                }
                catch (Exception ex)
                {
                    // The close decision is taken from the exception before the retry decision, so
                    // DisposeConnection in the finally block sees it.
                    closeConnection = ReplicationExceptionUtil.IsDisposeAndCloseConection(ex);
                    // Rethrows with "throw;" when no further attempt is allowed, which keeps the
                    // original stack trace.
                    if(!ReplicationExceptionUtil.HandleRetry(ex, primaryCount))
                        throw;
                }
                finally
                {
                    // Runs after both success and failure. The returned value replaces client,
                    // whose scope ends with this attempt.
                    client = ReplicationUtilities.DisposeConnection(client, ref closeConnection);
                }
            }

            return value;
        }

        /// <summary>
        /// Gets an object (by convention, a table's record) as an Xml representation
        /// </summary>
        /// <param name="objectToRetrieveXML"></param>
        /// <returns></returns>
        protected string GetObjectXML(Guid cacheMachineUid, bool isUpload, string objectToRetrieveXML)
        {
            // Returned unchanged, without any connection, when the request is empty or does not
            // start with exactly "<root>".
            string value = string.Empty;

            // Do nothing if nothing specified
            if (string.IsNullOrEmpty(objectToRetrieveXML) ||
                false == objectToRetrieveXML.StartsWith("<root>"))
                return value;

            bool closeConnection = false;
            const int RETRY_NUMBER = 5;

            // Same attempt loop, version check and disposal as RetrieveReferencedToFailedCommit;
            // only the data call differs.
            for (int primaryCount = 0; primaryCount < RETRY_NUMBER; primaryCount++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    if (isUpload)
                    {
                        var srtc = ServerRuntimeContext.CurrentRuntimeContext;

                        // >> To Get rid of FxCop NullPointerException
                        if (srtc == null)
                            throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");


                        // Remote path: a client cached by master URI, then DoVersionCheck, then
                        // GetObjectXML on the same client.
                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(Servers.MasterServer.GetURI);
                        WCFConnectionCache.Invoke<IReplicationUtilities>
                            (delegate(IReplicationUtilities service)
                            {
                                service.DoVersionCheck
                                    (Servers.MasterServer.PrmDatabase, Environment.MachineName, true,
                                    srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                                    srtc.GetAssemblyVersion("Framework.dll"),
                                    srtc.GetPRMDBVersion(Servers.CacheServer.PrmDatabase));
                            }, client);

                        value = WCFConnectionCache.Invoke<IReplicationUtilities, string>
                            (delegate(IReplicationUtilities service)
                            { return service.GetObjectXML(Servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid, objectToRetrieveXML); }, client);
                    }
                    else
                    {
                        // >> Do not use connection cache for local connection
                        using (var repUtility = new ReplicationUtilities())
                        {
                            // The local path reads the record XML from the cache server's database
                            // without the connection cache.
                            value = repUtility.GetObjectXML(Servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid, objectToRetrieveXML);
                        }
                    }

                    // On success the loop ends and value holds the reply; after five failed but
                    // retry-allowed attempts it stays empty.
                    break;
                }
                catch (Exception ex)
                {
                    closeConnection = ReplicationExceptionUtil.IsDisposeAndCloseConection(ex);
                    if (!ReplicationExceptionUtil.HandleRetry(ex, primaryCount))
                        throw;
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref closeConnection);
                }
            }

            return value;
        }

        /// <summary>
        /// Same guard, attempt loop and version check as GetObjectXML, but it calls
        /// GetObjectByFilterXML on the master or on the local cache database.
        /// </summary>
        protected string GetObjectByFilterXML(Guid cacheMachineUid, bool isUpload, string objectToRetrieveXML)
        {
            string value = string.Empty;

            // A request that is empty or not rooted at "<root>" returns an empty string without
            // contacting either database.
            if (string.IsNullOrEmpty(objectToRetrieveXML) ||
                false == objectToRetrieveXML.StartsWith("<root>"))
                return value;

            bool closeConnection = false;
            const int RETRY_NUMBER = 5;

            for (int primaryCount = 0; primaryCount < RETRY_NUMBER; primaryCount++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    // Upload queries the master; otherwise the cache server's database is queried
                    // directly.
                    if (isUpload)
                    {
                        var srtc = ServerRuntimeContext.CurrentRuntimeContext;

                        // >> To Get rid of FxCop NullPointerException
                        if (srtc == null)
                            throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");


                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(Servers.MasterServer.GetURI);
                        WCFConnectionCache.Invoke<IReplicationUtilities>
                            (delegate(IReplicationUtilities service)
                            {
                                service.DoVersionCheck
                                    (Servers.MasterServer.PrmDatabase, Environment.MachineName, true,
                                    srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                                    srtc.GetAssemblyVersion("Framework.dll"),
                                    srtc.GetPRMDBVersion(Servers.CacheServer.PrmDatabase));
                            }, client);

                        value = WCFConnectionCache.Invoke<IReplicationUtilities, string>
                            (delegate(IReplicationUtilities service)
                            { return service.GetObjectByFilterXML(Servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid, objectToRetrieveXML); }, client);
                    }
                    else
                    {
                        // >> Do not use connection cache for local connection
                        using (var repUtility = new ReplicationUtilities())
                        {
                            value = repUtility.GetObjectByFilterXML(Servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid, objectToRetrieveXML);
                        }
                    }

                    break;
                }
                catch (Exception ex)
                {
                    // As in the other fetches, the close flag is taken from the exception before
                    // HandleRetry decides whether to rethrow.
                    closeConnection = ReplicationExceptionUtil.IsDisposeAndCloseConection(ex);
                    if (!ReplicationExceptionUtil.HandleRetry(ex, primaryCount))
                        throw;
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref closeConnection);
                }
            }

            return value;
        }

        /// <summary>
        /// Loads a merge item node via WebService
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="objectValue">Could be integer or string</param>
        /// <returns></returns>
        protected string LoadMergeItemXML(Guid cacheMachineUid, bool isUpload, string tableName, object objectValue)
        {
            string value = string.Empty;

            // Unlike the other fetches, the context is checked before the loop, so a missing
            // context throws at once with no retry.
            var srtc = ServerRuntimeContext.CurrentRuntimeContext;

            // >> To Get rid of FxCop NullPointerException
            if (srtc == null)
                throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");

            bool closeConnection = false;
            const int RETRY_NUMBER = 5;

            for (int primaryCount = 0; primaryCount < RETRY_NUMBER; primaryCount++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    // Always goes to the master server; isUpload is not consulted, so there is no
                    // local branch here.
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(Servers.MasterServer.GetURI);

                    WCFConnectionCache.Invoke<IReplicationUtilities>
                        (delegate(IReplicationUtilities service)
                        {
                            // The version check precedes the merge item request on each attempt,
                            // using the same client.
                            service.DoVersionCheck
                                (Servers.MasterServer.PrmDatabase, Environment.MachineName, true,
                                srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                                srtc.GetAssemblyVersion("Framework.dll"),
                                srtc.GetPRMDBVersion(Servers.CacheServer.PrmDatabase));
                        }, client);

                    // objectValue is passed to the service as given, whatever its type.
                    value = WCFConnectionCache.Invoke<IReplicationUtilities, string>
                        (delegate(IReplicationUtilities service)
                        { return service.LoadMergeItemXml(Servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid, tableName, objectValue); }, client);

                    break;
                }
                catch (Exception ex)
                {
                    closeConnection = ReplicationExceptionUtil.IsDisposeAndCloseConection(ex);
                    if (!ReplicationExceptionUtil.HandleRetry(ex, primaryCount))
                        throw;
                }
                finally
                {
                    // Disposal follows the same rule as the other fetches: client and close flag
                    // go to DisposeConnection after each attempt.
                    client = ReplicationUtilities.DisposeConnection(client, ref closeConnection);
                }
            }

            return value;
        }

        /// <summary>
        /// Record down changes that had completed to ReplicationQueue
        /// </summary>
        /// <param name="exception">Empty if the items were applied successfully</param>
        /// <param name="mergeElementsToProcess">List of Merge Items</param>
        protected void RecordDeleteOrMergeChangesComplete
            (Guid cacheMachineUid, bool isUpload, string exception,
            List<XmlElement> mergeElementsToProcess)
        {
            // Do nothing if the merge element is null or no elements in the list
            if (mergeElementsToProcess == null || mergeElementsToProcess.Count <= 0)
                return;

            // Each element becomes one RecordChangesComplete call. An empty exception string gives
            // status Done; any other text gives StatusToPostIfFails.
            foreach (var mergesElement in mergeElementsToProcess)
            {
                // Required for processing
                string tableName = mergesElement.GetAttribute("tableName");

                // Will be updated, based on exception status 
                ReplicationQueueStatus status = string.IsNullOrEmpty(exception) ? ReplicationQueueStatus.Done : StatusToPostIfFails;

                #region Get ReplicationQueueUid AND updated the actual Uid to GuidDone

                // A missing or unparsable ReplicationQueueUid attribute becomes Guid.Empty rather
                // than skipping the element.
                Guid replicationQueueUid;
                if (!_format.TryParse(mergesElement.GetAttribute("ReplicationQueueUid"), out replicationQueueUid))
                    replicationQueueUid = Guid.Empty;

                // ObjectUid follows the same rule: Guid.Empty when the attribute is missing or
                // does not parse.
                Guid objectUid;
                if (!_format.TryParse(mergesElement.GetAttribute("ObjectUid"), out objectUid))
                    objectUid = Guid.Empty;

                // On Done, both objectUid and appliedKeyUid become ReplicationConstants.GuidDone.
                // On failure both keep the parsed ObjectUid, so an element with ObjectUid g is
                // recorded with g twice.
                objectUid = (status == ReplicationQueueStatus.Done ? ReplicationConstants.GuidDone : objectUid);
                Guid appliedKeyUid = (status == ReplicationQueueStatus.Done ? ReplicationConstants.GuidDone : objectUid);

                #endregion

                // When ProcessStartDateTime is null, UtcNow is read per element, so items in one
                // call can carry slightly different times.
                DateTime processStartDateTime = ProcessStartDateTime ?? DateTime.UtcNow;

                // The sync version is looked up per element from its own table name, through
                // _dbContext.
                long replicationSyncVersion = GetProcessSyncVersion(_dbContext, tableName);

                // Always records against the cache server's database. The error flag is true
                // exactly when exception text was given, and the three empty strings and three
                // nulls are passed unchanged for every element.
                RecordChangesComplete(Servers, isUpload, replicationQueueUid, processStartDateTime,
                    objectUid, status, tableName, appliedKeyUid, cacheMachineUid, Servers.CacheServer.PrmDatabase,
                    string.Empty, string.Empty, string.Empty, exception, !string.IsNullOrEmpty(exception), replicationSyncVersion, 
                    null, null, null);
            }

        }

        #endregion

        /// <summary>
        /// Determines whether the cache database is replicated
        /// </summary>
        /// <returns></returns>
        protected bool IsReplicatedDB(Guid cacheMachineUid, bool isUpload)
        {
            // Checks only the local cache database; cacheMachineUid and isUpload do not affect the
            // result.
            bool isValueMatched = false;
            
            using (var repUtility = new ReplicationUtilities())
            {
                // The answer comes from the cache server's database for this machine name.
                isValueMatched = repUtility.IsReplicatedDB(_servers.CacheServer.PrmDatabase, Environment.MachineName);
            }

            return isValueMatched;
        }

        /// <summary>
        /// Determines if initial replication is completed
        /// </summary>
        /// <returns></returns>
        protected bool IsInitalReplicationCompleted(Guid cacheMachineUid)
        {
            // Reads completion state from the cache server's database for the given cache machine,
            // with no retry loop and no version check.
            bool replicationComplete = false;

            using (var repUtility = new ReplicationUtilities())
            {
                replicationComplete = repUtility.IsGlobalReplicationComplete(Servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid);
            }

            return replicationComplete;
        }

        /// <summary>
        /// Same guard and attempt loop as GetObjectXML, calling GetCacheMachineReferenced on the
        /// master (upload) or on the local cache database.
        /// </summary>
        protected string GetCacheMachineReferenced
            (Guid cacheMachineUid, bool isUpload, string objectToRetrieveXML)
        {
            // Empty on a rejected request, or after all attempts fail with retries still allowed.
            string value = string.Empty;

            // Do nothing if nothing specified
            if (string.IsNullOrEmpty(objectToRetrieveXML) ||
                false == objectToRetrieveXML.StartsWith("<root>"))
                return value;

            bool closeConnection = false;
            const int RETRY_NUMBER = 5;

            for (int primaryCount = 0; primaryCount < RETRY_NUMBER; primaryCount++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    if (isUpload)
                    {
                        var srtc = ServerRuntimeContext.CurrentRuntimeContext;

                        // >> To Get rid of FxCop NullPointerException
                        if (srtc == null)
                            throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");


                        client = WCFConnectionCache.GetClient<IReplicationUtilities>(Servers.MasterServer.GetURI);
                        WCFConnectionCache.Invoke<IReplicationUtilities>
                            (delegate(IReplicationUtilities service)
                            {
                                service.DoVersionCheck
                                    (Servers.MasterServer.PrmDatabase, Environment.MachineName, true,
                                    srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                                    srtc.GetAssemblyVersion("Framework.dll"),
                                    srtc.GetPRMDBVersion(Servers.CacheServer.PrmDatabase));
                            }, client);

                        // The remote call runs only after DoVersionCheck succeeds on the same
                        // client.
                        value = WCFConnectionCache.Invoke<IReplicationUtilities, string>
                            (delegate(IReplicationUtilities service)
                            { return service.GetCacheMachineReferenced(Servers.MasterServer.PrmDatabase, Environment.MachineName, 
                                                                                                                   cacheMachineUid, objectToRetrieveXML); }, client);
                    }
                    else
                    {
                        // >> Do not use connection cache for local connection
                        using (var repUtility = new ReplicationUtilities())
                        {
                            // The local call uses the cache server's database and no connection
                            // cache.
                            value = repUtility.GetCacheMachineReferenced(Servers.CacheServer.PrmDatabase, Environment.MachineName, 
                                                                                                             cacheMachineUid, objectToRetrieveXML);
                        }
                    }

                    // Success ends the loop; the finally block then disposes the client as usual.
                    break;
                }
                catch (Exception ex)
                {
                    closeConnection = ReplicationExceptionUtil.IsDisposeAndCloseConection(ex);
                    if (!ReplicationExceptionUtil.HandleRetry(ex, primaryCount))
                        throw;
                }
                finally
                {
                    client = ReplicationUtilities.DisposeConnection(client, ref closeConnection);
                }
            }

            return value;
        }

        /// <summary>
        /// Removes successful commit delete or merge item to prevent from unrecoverable issue
        /// </summary>
        /// <param name="failedToCommitXML"></param>
        /// <param name="deleteOrMergeInfo"></param>
        protected string RemoveSuccessfulCommitDeleteOrMergeItem(string failedToCommitXML, ref string deleteOrMergeInfo)
        {
            // If either input is empty or wrongly rooted, deleteOrMergeInfo is cleared and
            // failedToCommitXML is returned unchanged.
            if (string.IsNullOrEmpty(failedToCommitXML) || false == failedToCommitXML.StartsWith("<FailedToCommitTables>") ||
                string.IsNullOrEmpty(deleteOrMergeInfo) || !deleteOrMergeInfo.StartsWith("<root>"))
            {
                deleteOrMergeInfo = string.Empty;
                return failedToCommitXML;
            }

            #region Loading objects 

            // Both strings are parsed; LoadXml throws XmlException on malformed text, and that
            // exception propagates.
            XmlDocument failedToCommitDoc = new XmlDocument();
            XmlDocument deleteOrMergesDoc = new XmlDocument();

            List<XmlElement> failedToCommitElements = null;
            List<XmlElement> deleteElements = null;

            try
            {
                failedToCommitDoc.LoadXml(failedToCommitXML);
                deleteOrMergesDoc.LoadXml(deleteOrMergeInfo); 

                // Collects the table elements under
                // FailedToCommitTables/REFERENCE_Constraint/object, which carry name and value
                // attributes.
                failedToCommitElements = failedToCommitDoc.SelectNodes("FailedToCommitTables/REFERENCE_Constraint/object/table")
                                    .OfType<XmlElement>().ToList();

                // Delete objects are read only when at least one failed table exists. Otherwise
                // deleteElements stays null and the info is cleared below.
                if(failedToCommitElements != null && failedToCommitElements.Count() > 0)
                {
                    deleteElements = deleteOrMergesDoc.SelectNodes("root/DeleteItem/object")
                                   .OfType<XmlElement>().ToList();
                }

                //Keep only the items that match the failed commits
                if (deleteElements != null && deleteElements.Count() > 0)
                {
                    // Keeps a delete object only when its "name::value" key matches a failed
                    // table. For example, table name "T" with value "5" gives "T::5". A delete
                    // object without a table child makes the cast result null, and reading its
                    // attributes then throws NullReferenceException. One object matching two
                    // failed entries appears twice.
                    deleteElements = deleteElements
                        .Join(failedToCommitElements,
                            s => { 
                                XmlElement inner = (XmlElement)s.SelectSingleNode("table");
                                var name = inner.GetAttribute("name");
                                var value = inner.GetAttribute("value");
                                return string.Format("{0}::{1}", name, value);
                            },
                            t => { 
                                var name = t.GetAttribute("name");
                                var value = t.GetAttribute("value");
                                return string.Format("{0}::{1}", name, value);
                            },
                            (s, t) => s)
                        .ToList();
                }
                
                //Remove ineffective item from deleteOrMergeInfo
                if (deleteElements != null && deleteElements.Count() > 0)
                {
                    // Rebuilds the info with only the matching DeleteItem objects; any MergeItem
                    // section of the input is dropped.
                    deleteOrMergeInfo = string.Format("<root>\r\n\t<DeleteItem>\r\n{0}\t</DeleteItem>\r\n</root>",
                                                        deleteElements.Select(s => "\t\t" + s.OuterXml + "\r\n")
                                                            .Aggregate((current, next) => current + next));
                }
                else
                {
                    // With no matches, the caller receives an empty info string.
                    deleteOrMergeInfo = string.Empty;
                }
            }
            finally
            {
                // Only releases the local references; exceptions from the try still propagate.
                failedToCommitElements = null;
                failedToCommitDoc = null;
                deleteOrMergesDoc = null;
                deleteElements = null;
            }
            #endregion

            // failedToCommitXML is returned unchanged; only the ref argument deleteOrMergeInfo is
            // rewritten.
            return failedToCommitXML;
        }
    }
}
