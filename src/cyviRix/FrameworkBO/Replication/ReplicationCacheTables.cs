using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Net;
using cyviRix.Framework.Replication;
using cyviRix.Framework.Util;
using cyviRix.Prm.BusinessObject;
using log4net;
using Neo.Core;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The replicated tables of a cache machine in one pass. GetChanges reads each table's changes
    /// since the version last synchronized (ReplicationFilter) up to the pass's anchor and raises
    /// <see cref="SyncTableEvent"/> for it; <see cref="SaveData"/> writes them on the other side and
    /// records the anchor. Upload goes from the cache database to the master, download from the
    /// master to the cache database; rows written by replication carry the cache machine's change
    /// context, so they are not sent back.
    /// </summary>
    public class ReplicationCacheTables : ReplicationDataRetriever
    {
        /// <summary>Raised with each table's changes, in the rules' order.</summary>
        public event EventHandler<ReplicationSyncTableEventArgs> SyncTableEvent;

        public override void GetChanges(PRMServerPairContext servers, Guid cacheMachineUid, bool isUpload, ILog logger)
        {
            _servers = servers;
            _dbContext = servers.CacheServer.PrmDatabase;
            if (ProcessSyncReceivedAnchors == null)
            {
                return;
            }
            foreach (XmlElement table in ReplicationRuleConfig.GetTables(ReplicationRuleConfig.GetConfigXmlWithEntityMapValidation(), isUpload))
            {
                string tableName = table.GetAttribute("name");
                long toAnchor;
                if (!ProcessSyncReceivedAnchors.TryGetValue(tableName, out toAnchor))
                {
                    continue;
                }
                ReplicationFilter filter = LoadFilter(cacheMachineUid, tableName);
                // A table never downloaded is downloaded whole (-1); uploads start from the cache's
                // first tracked change (0).
                long fromAnchor = isUpload
                    ? (filter == null ? 0 : filter.LastSyncSentAnchor)
                    : (filter == null || filter.IsDBNullValue("LastSyncReceivedAnchor") ? -1 : filter.LastSyncReceivedAnchor);
                if (fromAnchor >= 0 && fromAnchor >= toAnchor)
                {
                    continue;
                }
                string changes = isUpload
                    ? LocalChanges(cacheMachineUid, tableName, fromAnchor, toAnchor)
                    : MasterChanges(cacheMachineUid, tableName, fromAnchor, toAnchor);
                Logging.LogMessage(logger, string.Format("{0} {1} from version {2} to {3}.", isUpload ? "Uploading" : "Downloading", tableName, fromAnchor, toAnchor));
                SyncTableEvent?.Invoke(this, new ReplicationSyncTableEventArgs(cacheMachineUid, tableName, isUpload, changes, toAnchor));
            }
            if (!isUpload)
            {
                using (var ru = new ReplicationUtilities())
                {
                    if (!ru.IsGlobalReplicationComplete(_dbContext, Environment.MachineName, cacheMachineUid))
                    {
                        ru.SetGlobalReplicationComplete(_dbContext, Environment.MachineName, cacheMachineUid);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a table's changes on the other side (the master for an upload, the cache database
        /// for a download) and records the anchor they reach in the cache's ReplicationFilter.
        /// </summary>
        public void SaveData(object sender, ReplicationSyncTableEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Changes))
            {
                if (e.IsUpload)
                {
                    ApplyOnMaster(e);
                }
                else
                {
                    using (var ru = new ReplicationUtilities())
                    {
                        ru.ApplyChanges(_servers.CacheServer.PrmDatabase, Environment.MachineName, e.CacheMachineUid, e.TableName, e.Changes);
                    }
                }
            }
            using (ObjectContext context = _servers.CacheServer.PrmDatabase.GetObjectContext(GetType().ToString(), true))
            {
                ReplicationFilter filter = new ReplicationFilterFactory(context)
                    .FindFirst("CacheMachineUid = {0} AND TableName = {1}", e.CacheMachineUid, e.TableName);
                if (filter == null)
                {
                    filter = new ReplicationFilterFactory(context).CreateObject();
                    filter.CacheMachineUid = e.CacheMachineUid;
                    filter.TableName = e.TableName;
                }
                if (e.IsUpload)
                {
                    filter.LastSyncSentAnchor = e.Anchor;
                }
                else
                {
                    filter.LastSyncReceivedAnchor = e.Anchor;
                    filter.LastSyncDate = DateTime.UtcNow;
                }
                filter.LastModifiedDate = DateTime.UtcNow;
                context.SaveChanges(true, 3636);
            }
        }

        /// <summary>
        /// Deletes the patient from the cache database: first the rows of each rule table with a
        /// patient filter, last table first, then the object itself. The deletes carry the cache
        /// machine's change context, so they are not uploaded.
        /// </summary>
        public override void Purge(PRMServerPairContext servers, Guid cacheMachineUid, string tableName, Guid objectUid)
        {
            _servers = servers;
            _dbContext = servers.CacheServer.PrmDatabase;
            XmlDocument rules = ReplicationRuleConfig.GetConfigXmlWithEntityMapValidation();
            using (var ru = new ReplicationUtilities())
            {
                foreach (XmlElement table in rules.SelectNodes("tables/table[Patient/@filterColumn=\"PatientUid\"]").OfType<XmlElement>()
                    .OrderByDescending(t => { int sequence; return int.TryParse(t.GetAttribute("Sequence"), out sequence) ? sequence : 0; }))
                {
                    if (table.GetAttribute("name").Equals(tableName))
                    {
                        continue;
                    }
                    foreach (XmlElement filter in table.SelectNodes("Patient").OfType<XmlElement>())
                    {
                        ru.PurgeObject(_dbContext, Environment.MachineName, cacheMachineUid, table.GetAttribute("name"), filter.OuterXml, objectUid);
                    }
                }
                ru.PurgeObject(_dbContext, Environment.MachineName, cacheMachineUid, tableName, string.Empty, objectUid);
            }
        }

        /// <summary>
        /// Applies the master's merge items (isMergeItem) or delete items of strDoc to the cache
        /// database, count items from startIndex (0: all the rest), and records each on the master.
        /// Items queued before the cache's first replication completed (firstInstallDate) are
        /// already in the data it downloaded then: they are recorded as done without being applied.
        /// </summary>
        public void ApplyDeleteOrMerge(PRMServerPairContext servers, Guid cacheMachineUid, bool isUpload, string tableName, string strDoc,
            DateTime firstInstallDate, DateTime processStartDateTime, bool isMergeItem, int startIndex, int count)
        {
            _servers = servers;
            _dbContext = servers.CacheServer.PrmDatabase;
            ProcessStartDateTime = processStartDateTime;
            var document = new XmlDocument();
            document.LoadXml(strDoc);
            IEnumerable<XmlElement> items = document.SelectNodes(isMergeItem ? "root/MergeItem/object" : "root/DeleteItem/object").OfType<XmlElement>().Skip(startIndex);
            List<XmlElement> selected = (count > 0 ? items.Take(count) : items).ToList();
            List<XmlElement> alreadyIn = selected.Where(s =>
            {
                DateTime created;
                return DateTime.TryParse(s.GetAttribute("CreatedDate"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out created)
                    && created < firstInstallDate;
            }).ToList();
            RecordDeleteOrMergeChangesComplete(cacheMachineUid, isUpload, string.Empty, alreadyIn);
            ApplyMergeItemToDB(cacheMachineUid, isUpload, selected.Except(alreadyIn).ToList());
        }

        public override void Dispose()
        {
            SyncTableEvent = null;
            base.Dispose();
        }

        private ReplicationFilter LoadFilter(Guid cacheMachineUid, string tableName)
        {
            using (ObjectContext context = _dbContext.GetObjectContext(GetType().ToString(), true))
            {
                return new ReplicationFilterFactory(context).FindFirst("CacheMachineUid = {0} AND TableName = {1}", cacheMachineUid, tableName);
            }
        }

        private string LocalChanges(Guid cacheMachineUid, string tableName, long fromAnchor, long toAnchor)
        {
            using (var ru = new ReplicationUtilities())
            {
                return ru.GetChanges(_dbContext, Environment.MachineName, cacheMachineUid, tableName, fromAnchor, toAnchor);
            }
        }

        private string MasterChanges(Guid cacheMachineUid, string tableName, long fromAnchor, long toAnchor)
        {
            string changes = string.Empty;
            bool isDisposeAndCloseConection = false;
            for (int i = 0; i < ReplicationExceptionUtil.MaxRetries; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                    changes = WCFConnectionCache.Invoke<IReplicationUtilities, string>(service =>
                        service.GetChanges(_servers.MasterServer.PrmDatabase, Environment.MachineName, cacheMachineUid, tableName, fromAnchor, toAnchor), client);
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
            return changes;
        }

        private void ApplyOnMaster(ReplicationSyncTableEventArgs e)
        {
            bool isDisposeAndCloseConection = false;
            for (int i = 0; i < ReplicationExceptionUtil.MaxRetries; i++)
            {
                WCFClientChannel<IReplicationUtilities> client = null;
                try
                {
                    client = WCFConnectionCache.GetClient<IReplicationUtilities>(_servers.MasterServer.GetURI, null, null, true);
                    WCFConnectionCache.Invoke<IReplicationUtilities, int>(service =>
                        service.ApplyChanges(_servers.MasterServer.PrmDatabase, Environment.MachineName, e.CacheMachineUid, e.TableName, e.Changes), client);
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
}
