using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Net;
using cyviRix.FrameworkBO.Replication;
using cyviRix.Prm.BusinessObject;
using log4net;
using Neo.Core;

namespace cyviRix.Framework.Replication
{
    /// <summary>
    /// The state of a replication pass that the data retrievers share: the servers, the database
    /// written, the pass's start and anchors, and how queue items and row limits are recorded.
    /// </summary>
    public abstract partial class ReplicationDataRetriever
    {
        /// <summary>The ReplicationSettings row holding the row limits of the batches (&lt;tables&gt;&lt;table name maxCount&gt;&lt;MaxRow Sequence value/&gt;).</summary>
        public const string MaxRowToRetrySetting = "Replication.MaxRowToRetry";

        protected PRMServerPairContext _servers;
        protected DBContext _dbContext;
        protected readonly ValueFormat _format = new ValueFormat();
        private ILog _logger;

        public PRMServerPairContext Servers
        {
            get { return _servers; }
        }

        public DateTime? ProcessStartDateTime { get; set; }

        public Dictionary<string, long> ProcessSyncReceivedAnchors { get; set; }

        public bool SkipCreateConflictMessage { get; set; }

        /// <summary>The status a queue item gets when it could not be applied.</summary>
        protected virtual ReplicationQueueStatus StatusToPostIfFails
        {
            get { return ReplicationQueueStatus.Failed; }
        }

        protected ILog Logger
        {
            get { return _logger ?? (_logger = PRMReplicationUtil.GetLogger(_servers)); }
        }

        public abstract void GetChanges(PRMServerPairContext servers, Guid cacheMachineUid, bool isUpload, ILog logger);

        public abstract void Purge(PRMServerPairContext servers, Guid cacheMachineUid, string tableName, Guid objectUid);

        public virtual void Dispose()
        {
        }

        /// <summary>The pass's anchor of the table; without one, the database's current change tracking version.</summary>
        protected long GetProcessSyncVersion(DBContext dbContext, string tableName)
        {
            long anchor;
            if (ProcessSyncReceivedAnchors != null && ProcessSyncReceivedAnchors.TryGetValue(tableName ?? string.Empty, out anchor))
            {
                return anchor;
            }
            using (var ru = new ReplicationUtilities())
            {
                return ru.GetCurrentVersion(dbContext);
            }
        }

        /// <summary>
        /// Records a queue item as applied (Done) or failed, with the exception text, where the item
        /// is queued: the master's queue for a download, the cache's own for an upload. The other
        /// values describe the item for the log.
        /// </summary>
        protected void RecordChangesComplete(PRMServerPairContext servers, bool isUpload, Guid replicationQueueUid, DateTime processStartDateTime, Guid objectUid,
            ReplicationQueueStatus status, string tableName, Guid appliedKeyUid, Guid cacheMachineUid, DBContext dbContext,
            string columnName, string columnValue, string objectXml, string exception, bool isFailed, long replicationSyncVersion,
            DateTime? lastSyncDate, Guid? conflictUid, string conflictXml)
        {
            Framework.Util.Logging.LogMessage(Logger, string.Format("Queue item {0} of {1} ({2}) {3} at version {4} in {5}.",
                replicationQueueUid, tableName, objectUid, isFailed ? "failed: " + exception : "applied", replicationSyncVersion, dbContext?.Database));
            if (isUpload)
            {
                using (var ru = new ReplicationUtilities())
                {
                    ru.RecordChangesComplete(servers.CacheServer.PrmDatabase, Environment.MachineName, cacheMachineUid, replicationQueueUid, status, exception);
                }
                return;
            }
            bool isDisposeAndCloseConection = false;
            WCFClientChannel<IReplicationUtilities> client = null;
            try
            {
                client = WCFConnectionCache.GetClient<IReplicationUtilities>(servers.MasterServer.GetURI, null, null, true);
                WCFConnectionCache.Invoke<IReplicationUtilities>(service =>
                {
                    service.RecordChangesComplete(servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid, replicationQueueUid, status, exception);
                }, client);
            }
            catch (Exception ex)
            {
                isDisposeAndCloseConection = ReplicationExceptionUtil.IsDisposeAndCloseConection(ex);
                throw;
            }
            finally
            {
                client = ReplicationUtilities.DisposeConnection(client, ref isDisposeAndCloseConection);
            }
        }

        /// <summary>Reads the row limits of the batches from the cache database (an empty document when none are set).</summary>
        public static void InitMaxRowToRetry(PRMServerPairContext servers, out XmlDocument xmlDoc, ILog logger)
        {
            xmlDoc = new XmlDocument();
            string xml = null;
            using (ObjectContext context = servers.CacheServer.PrmDatabase.GetObjectContext(typeof(ReplicationDataRetriever).ToString(), true))
            {
                xml = new ReplicationSettingsFactory(context).FindFirst("Name = {0}", MaxRowToRetrySetting)?.XmlValue;
            }
            xmlDoc.LoadXml(string.IsNullOrEmpty(xml) ? "<tables/>" : xml);
        }

        /// <summary>
        /// The rows of a batch of that name on attempt retry: the MaxRow value of Sequence retry;
        /// without one, maxCount shared out over the attempts (maxCount / (retry + 1)). maxCount is
        /// first set to the table's maxCount when the document gives one.
        /// </summary>
        public static int MaxRows(string name, int retry, XmlDocument xmlDoc, ref int maxCount, ILog logger)
        {
            XmlElement table = xmlDoc?.SelectNodes("tables/table").OfType<XmlElement>().FirstOrDefault(t => t.GetAttribute("name") == name);
            int configured;
            if (table != null && int.TryParse(table.GetAttribute("maxCount"), out configured) && configured > 0)
            {
                maxCount = configured;
            }
            XmlElement row = table?.SelectNodes("MaxRow").OfType<XmlElement>().FirstOrDefault(r => r.GetAttribute("Sequence") == retry.ToString());
            int rows;
            if (row != null && int.TryParse(row.GetAttribute("value"), out rows))
            {
                return rows;
            }
            return maxCount / (retry + 1);
        }

        /// <summary>Parses the values that queue items carry as attributes.</summary>
        protected sealed class ValueFormat
        {
            public bool TryParse(string text, out Guid value)
            {
                return Guid.TryParse(text, out value);
            }
        }
    }
}
