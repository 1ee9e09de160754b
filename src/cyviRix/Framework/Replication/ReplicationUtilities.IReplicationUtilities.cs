/*
 * Runs the replication service between a master database and its cache machines' databases. Each
 * call opens its own object context on the database it is given. It then reads or writes
 * ReplicationSettings, ListCacheMachine, ReplicationQueue and ReplicationStatus rows, or runs a
 * stored procedure through Execute, so nothing is kept in memory between calls. Per-machine state
 * lives in settings rows found by setting name plus the machine's uid in GuidValue. The bulk
 * download is a chain of calls: ExportData writes .dat and .fmt files per table and packs them
 * into pieces, the pieces are read out and written with LoadFile and SaveFile, ExtractFile unpacks
 * them, and ImportData loads the files that extraction leaves in the export directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using cyviRix.FrameworkBO.Replication;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Database;

namespace cyviRix.Framework.Replication
{
    /// <summary>
    /// The replication service (IReplicationUtilities) over the database each call names: the
    /// master serves it to its cache servers, and a cache server calls it in process on its own
    /// database. Settings are ReplicationSettings rows; change tracking, change sets, purge, export
    /// and import run as the database's procedures.
    /// </summary>
    public partial class ReplicationUtilities
    {
        /// <summary>
        /// Setting names stored in the Name column of ReplicationSettings. The ones read through
        /// the three-argument Setting overload or DeleteSettings are per machine, with the
        /// machine's uid in GuidValue; the others are read as one row for the whole database.
        /// </summary>
        private const string IsCacheServerSetting = "Replication.IsCacheServer";
        private const string ProcessStartUpInfoSetting = "Replication.ProcessStartUpInfo";
        private const string DownloadFileInfoSetting = "Replication.DownloadFileInfo";
        private const string STSReconfigInfoSetting = "Replication.STSReconfigInfo";
        private const string RetentionDaysSetting = "Replication.ChangeTrackingRetentionDays";
        private const string TablesToDisableSetting = "Replication.TablesToDisableChangeTracking";
        private const string SkipCreateConflictMessageSetting = "Replication.SkipCreateConflictMessage";
        private const string MaintenanceTaskStartTimeSetting = "Replication.MaintenanceTaskStartTime";
        private const string MaxCompressedFileSizeSetting = "Replication.MaxCompressedFileSize";
        private const string DownloadProcessorSetting = "Replication.DownloadProcessor";
        private const string DownloadTableConfigSetting = "Replication.DownloadTableConfig";
        private const string LocalDownloadTableConfigSetting = "Replication.LocalDownloadTableConfig";
        /// <summary>
        /// Action value of queue items that carry a process state override; GetReplicationMode
        /// looks for it.
        /// </summary>
        private const string OverrideProcessStateAction = "OverrideProcessState";
        private const short PurgeAction = 2;

        #region IReplicationUtilities Members

        /// <summary>
        /// Refuses, with ReplicationConfigurationException, a caller whose business object or
        /// framework assembly version or whose database version differs from this server's.
        /// </summary>
        public void DoVersionCheck(DBContext prmDatabase, string machineName, bool isCacheServer, string businessObjectVersion, string frameworkVersion, string prmDBVersion)
        {
            // Installed assembly versions and the database version come from the runtime context,
            // so the check cannot run without it and fails loudly instead of passing.
            ServerRuntimeContext srtc = ServerRuntimeContext.CurrentRuntimeContext
                ?? throw new ApplicationException("Failed to get server runtime context - required for replication VersionCheck");
            // The three arrays are parallel: index 0 is business objects, 1 is framework, 2 is
            // database. Adding a check means adding an entry at the same index in all three.
            string[] mine =
            {
                srtc.GetAssemblyVersion("cyviRix.Prm.BusinessObject.dll"),
                srtc.GetAssemblyVersion("Framework.dll"),
                srtc.GetPRMDBVersion(prmDatabase)
            };
            string[] theirs = { businessObjectVersion, frameworkVersion, prmDBVersion };
            string[] names = { "business objects", "framework", "database" };
            for (int i = 0; i < mine.Length; i++)
            {
                if (!string.Equals(mine[i] ?? string.Empty, theirs[i] ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ReplicationConfigurationException(string.Format("The {0} version {1} of {2} '{3}' differs from the master's {4}.",
                        names[i], theirs[i], isCacheServer ? "cache machine" : "server", machineName, mine[i]));
                }
            }
        }

        /// <summary>
        /// Lists the patient assignments of the cache machine as &lt;tables&gt;&lt;table
        /// .../&gt;&lt;/tables&gt;; returns an empty string rather than an empty element when the
        /// machine has none.
        /// </summary>
        public string GetPatients(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                List<ReplicationCacheMachinePatient> patients = new ReplicationCacheMachinePatientFactory(context).Find("CacheMachineUid = {0}", cacheMachineUid).ToList();
                if (patients.Count == 0)
                {
                    return string.Empty;
                }
                return new XElement("tables", patients.Select(p =>
                {
                    var table = new XElement("table",
                        new XAttribute("CacheMachineUid", p.CacheMachineUid),
                        new XAttribute("PatientUid", p.PatientUid),
                        new XAttribute("Action", p.Action),
                        new XAttribute("CurrentAction", p.CurrentAction));
                    if (p.PurgeDate.HasValue)
                    {
                        // PurgeDate is added only when present, in invariant culture with
                        // milliseconds and no zone marker, so the reader must parse that exact
                        // pattern. Rows without a purge date have no PurgeDate attribute at all.
                        table.Add(new XAttribute("PurgeDate", p.PurgeDate.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)));
                    }
                    return table;
                })).ToString();
            }
        }

        /// <summary>The change tracking retention (days, 2 when not set) and the tables left out of it (&lt;tables&gt;).</summary>
        public void LoadSqlChangeTrackingSetting(DBContext prmDatabase, string machineName, out int retentionPeriod, out string tableToDisableSqlChangeTrackingXML)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                ReplicationSettings retention = Setting(context, RetentionDaysSetting);
                // The default of 2 applies both when the row is missing and when it exists with a
                // null IntegerValue.
                retentionPeriod = retention == null || retention.IsDBNullValue("IntegerValue") ? 2 : retention.IntegerValue;
                string tables = Setting(context, TablesToDisableSetting)?.XmlValue;
                // A missing or empty setting becomes an empty <tables /> element, so callers can
                // always parse the result and find no tables to leave out.
                tableToDisableSqlChangeTrackingXML = string.IsNullOrEmpty(tables) ? "<tables />" : tables;
            }
        }

        /// <summary>
        /// Whether the cache's configuration (&lt;CacheMachine CacheMachineUid Name/&gt;) still matches this
        /// server's: the machine exists here under that name and is active.
        /// </summary>
        public bool ValidateCacheMachineConfig(DBContext prmDatabase, string machineName, string cacheMachineConfig, out string errorMsg)
        {
            errorMsg = string.Empty;
            XElement config;
            try
            {
                // Text that is not well-formed XML gives false with a message instead of an
                // exception; a null string also throws from Parse, and that exception is not
                // caught here.
                config = XElement.Parse(cacheMachineConfig);
            }
            catch (XmlException)
            {
                errorMsg = string.Format("The configuration of cache machine '{0}' cannot be read.", machineName);
                return false;
            }
            Guid cacheMachineUid;
            // A missing or malformed CacheMachineUid attribute leaves the uid at Guid.Empty, and
            // the lookup below then runs with that value.
            Guid.TryParse((string)config.Attribute("CacheMachineUid"), out cacheMachineUid);
            using (ObjectContext context = Open(prmDatabase))
            {
                ListCacheMachine machine = new ListCacheMachineFactory(context).FindObject(cacheMachineUid);
                // The checks run in order and only the first failure is reported: missing machine,
                // then a name differing other than by case, then an inactive machine.
                if (machine == null)
                {
                    errorMsg = string.Format("Cache machine '{0}' ({1}) does not exist on the master server.", machineName, cacheMachineUid);
                }
                else if (!string.Equals(machine.Name, (string)config.Attribute("Name"), StringComparison.OrdinalIgnoreCase))
                {
                    errorMsg = string.Format("Cache machine {0} is named '{1}' on the master server, not '{2}'.", cacheMachineUid, machine.Name, (string)config.Attribute("Name"));
                }
                else if (machine.Inactive)
                {
                    errorMsg = string.Format("Cache machine '{0}' is inactive on the master server.", machineName);
                }
            }
            // Success is signalled only by an empty message, so every failing branch above must
            // set errorMsg.
            return string.IsNullOrEmpty(errorMsg);
        }

        /// <summary>
        /// Removes every STS reconfiguration row recorded for the machine; nothing is saved when
        /// there is none.
        /// </summary>
        public void DeleteSTSReconfigInfo(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            DeleteSettings(prmDatabase, STSReconfigInfoSetting, cacheMachineUid);
        }

        /// <summary>The pending migration items of the cache machine (&lt;root&gt;&lt;object .../&gt;); empty when none.</summary>
        public string LoadMigrationXml(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            return QueueItemsXml(prmDatabase, cacheMachineUid, new[] { "Migration" }, null, null);
        }

        /// <summary>
        /// Returns pending Merge and Delete items. They are narrowed to one record only when
        /// tableName is given and objectValue converts to a non-empty Guid; otherwise every pending
        /// item of those actions for the machine is returned.
        /// </summary>
        public string LoadMergeItemXml(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, object objectValue)
        {
            return QueueItemsXml(prmDatabase, cacheMachineUid, new[] { "Merge", "Delete" }, tableName, objectValue);
        }

        public void DeleteProcessStartUpInfo(DBContext prmDatabase, string machineName)
        {
            // The uid comes from the machine's active row or, failing that, from the database's
            // cache registration. When neither exists it is Guid.Empty, and only rows stored under
            // Guid.Empty are deleted.
            Guid cacheMachineUid;
            using (ObjectContext context = Open(prmDatabase))
            {
                cacheMachineUid = MachineUid(context, machineName);
            }
            DeleteSettings(prmDatabase, ProcessStartUpInfoSetting, cacheMachineUid);
        }

        /// <summary>The cache machine's seconds between passes; false when the machine or the value is missing.</summary>
        public bool GetReplicationInterval(DBContext prmDatabase, string machineName, out int replicationSchedulingTimer)
        {
            // -1 is what callers see whenever false is returned.
            replicationSchedulingTimer = -1;
            using (ObjectContext context = Open(prmDatabase))
            {
                ListCacheMachine machine = ActiveMachine(context, machineName);
                // Only an active machine of that name counts; a machine row with a null
                // TriggerReplicationSeconds also yields false.
                if (machine == null || machine.IsDBNullValue("TriggerReplicationSeconds"))
                {
                    return false;
                }
                replicationSchedulingTimer = machine.TriggerReplicationSeconds;
                return true;
            }
        }

        /// <summary>The active cache machine of that name and its row as a change set; Guid.Empty and empty when there is none.</summary>
        public void GetCacheMachineXML(DBContext prmDatabase, string machineName, out Guid cacheMachineUid, out string cacheMachineXML)
        {
            // Both outs are set before the lookup so an early return leaves them at Guid.Empty and
            // empty.
            cacheMachineUid = Guid.Empty;
            cacheMachineXML = string.Empty;
            using (ObjectContext context = Open(prmDatabase))
            {
                ListCacheMachine machine = ActiveMachine(context, machineName);
                if (machine == null)
                {
                    return;
                }
                cacheMachineUid = machine.CacheMachineUid;
                // The row is read through the same row procedure as other change sets, so
                // SaveCacheMachineXML on the cache can apply it with Replication_ApplyChanges.
                cacheMachineXML = Execute(context, "Replication_GetRows", "@TableName", "ListCacheMachine", "@ColumnName", "CacheMachineUid", "@Value", machine.CacheMachineUid) as string ?? string.Empty;
            }
        }

        /// <summary>
        /// The start time and the per-table change tracking versions of the machine's pass. When none
        /// are recorded and createIfMissing is set, they are recorded now: the current version for
        /// each replicated table (change tracking is turned on first when it is off).
        /// </summary>
        public void GetProcessStartUpInfo(DBContext prmDatabase, string machineName, bool createIfMissing, out DateTime processStartupDateTime, out Dictionary<string, long> processStartupSyncVersions)
        {
            // Fallback time for a stored row whose DateTimeValue is null.
            processStartupDateTime = DateTime.UtcNow;
            processStartupSyncVersions = null;
            using (ObjectContext context = Open(prmDatabase))
            {
                // The uid falls back to the cache registration when no active machine row of that
                // name exists, so a cache database finds its own start-up row.
                Guid cacheMachineUid = MachineUid(context, machineName);
                ReplicationSettings info = Setting(context, ProcessStartUpInfoSetting, cacheMachineUid);
                if (info == null)
                {
                    if (!createIfMissing)
                    {
                        return;
                    }
                    string error;
                    // Change tracking must be on before the version is read. Otherwise the anchors
                    // would not match the versions that later change queries count from.
                    if (!IsSqlChangeTrackingEnabled(prmDatabase, machineName, false, out error))
                    {
                        int retentionPeriod;
                        string tablesToDisable;
                        LoadSqlChangeTrackingSetting(prmDatabase, machineName, out retentionPeriod, out tablesToDisable);
                        EnableSqlChangeTrackingWithOverrideSetting(prmDatabase, machineName, false, retentionPeriod, tablesToDisable);
                    }
                    // Every table gets the same anchor: the single database version read once
                    // here. Example: version 500 gives <anchors><table name="A"
                    // anchor="500"/><table name="B" anchor="500"/></anchors>.
                    long version = GetCurrentVersion(prmDatabase);
                    info = new ReplicationSettingsFactory(context).CreateObject();
                    info.Name = ProcessStartUpInfoSetting;
                    info.GuidValue = cacheMachineUid;
                    info.DateTimeValue = DateTime.UtcNow;
                    info.XmlValue = new XElement("anchors", ReplicationTables(prmDatabase)
                        .Select(name => new XElement("table", new XAttribute("name", name), new XAttribute("anchor", version)))).ToString();
                    // The new row is saved before it is read back below, so a second call finds it
                    // and does not create another anchor set.
                    context.SaveChanges(true, 3636);
                }
                processStartupDateTime = info.DateTimeValue ?? processStartupDateTime;
                // Names from ReplicationTables are distinct ignoring case, so building the
                // dictionary does not meet duplicate keys for rows created here. A missing anchor
                // attribute makes the long cast throw.
                processStartupSyncVersions = XElement.Parse(info.XmlValue).Elements("table")
                    .ToDictionary(t => (string)t.Attribute("name"), t => (long)t.Attribute("anchor"));
            }
        }

        public void DeleteOverrideProcessStateQueue(DBContext prmDatabase, string machineName, Guid overrideProcessStateQueueUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // A uid that matches no queue item is ignored, so deleting the same override twice
                // does no harm.
                ReplicationQueue item = new ReplicationQueueFactory(context).FindObject(overrideProcessStateQueueUid);
                if (item != null)
                {
                    item.Delete();
                    context.SaveChanges(true, 3636);
                }
            }
        }

        /// <summary>Whether conflict messages are skipped; false when the setting is missing.</summary>
        public bool GetCreateConflictMessageSetting(DBContext prmDatabase, string machineName, out bool skipCreateConflictMessage)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                ReplicationSettings setting = Setting(context, SkipCreateConflictMessageSetting);
                // The return value tells whether the row exists, while the out value is its
                // BoolValue; a missing row gives false for both.
                skipCreateConflictMessage = setting != null && setting.BoolValue;
                return setting != null;
            }
        }

        /// <summary>The machine's replication mode, and the oldest pending override of its process state, if any.</summary>
        public void GetReplicationMode(DBContext prmDatabase, string machineName, out ListCacheMachine.ReplicationModes replicationMode, out ReplicationProcessState? overrideProcessState, out Guid? overrideProcessStateQueueUid)
        {
            // Defaults stand when no active machine has that name: Normal mode and no override.
            replicationMode = ListCacheMachine.ReplicationModes.Normal;
            overrideProcessState = null;
            overrideProcessStateQueueUid = null;
            using (ObjectContext context = Open(prmDatabase))
            {
                ListCacheMachine machine = ActiveMachine(context, machineName);
                if (machine == null)
                {
                    return;
                }
                // A null ReplicationMode column keeps Normal.
                if (!machine.IsDBNullValue("ReplicationMode"))
                {
                    replicationMode = machine.ReplicationMode;
                }
                // Queue items are filtered by machine, action and Pending status in the query,
                // then in memory to those with a process state. They are sorted so items with no
                // CreatedDate come first as DateTime.MinValue; the earliest one wins.
                ReplicationQueue item = new ReplicationQueueFactory(context)
                    .Find("CacheMachineUid = {0} AND Action = {1} AND Status = {2}", machine.CacheMachineUid, OverrideProcessStateAction, (int)ReplicationQueueStatus.Pending)
                    .Where(q => q.ProcessState.HasValue)
                    .OrderBy(q => q.CreatedDate ?? DateTime.MinValue)
                    .FirstOrDefault();
                if (item != null)
                {
                    overrideProcessState = (ReplicationProcessState)item.ProcessState.Value;
                    overrideProcessStateQueueUid = item.ReplicationQueueUid;
                }
            }
        }

        /// <summary>The time of day the daily download starts; null for midnight.</summary>
        public void LoadMaintenanceTaskStartTime(DBContext prmDatabase, string machineName, Guid cacheMachineUid, out DateTime? maintenanceTaskStartTime)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // Only DateTimeValue is used; a missing row or null value gives null.
                maintenanceTaskStartTime = Setting(context, MaintenanceTaskStartTimeSetting)?.DateTimeValue;
            }
        }

        /// <summary>The piece sizes (&lt;tables&gt;&lt;MaxSize Sequence value/&gt;), the processors (&lt;Processors&gt;) and the tables (&lt;tables&gt;) of the download.</summary>
        public void LoadMaintenanceTaskSetting(DBContext prmDatabase, string machineName, Guid cacheMachineUid, out string maxCompressedFileSize, out string downloadProcessor, out string downloadTableConfig)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // Each missing setting becomes an empty string instead of null.
                maxCompressedFileSize = Setting(context, MaxCompressedFileSizeSetting)?.XmlValue ?? string.Empty;
                downloadProcessor = Setting(context, DownloadProcessorSetting)?.XmlValue ?? string.Empty;
                downloadTableConfig = Setting(context, DownloadTableConfigSetting)?.XmlValue ?? string.Empty;
            }
        }

        /// <summary>
        /// Exports each table of tableToProcess with its processor's export procedure into the cache
        /// machine's export directory here, and packs the files into pieces of zipFileSize bytes.
        /// </summary>
        public void ExportData(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableToProcess, int zipFileSize, string processors, out string compressedFileName, out string compressData)
        {
            // The export directory is named by the machine's uid string here, while the cache-side
            // methods below name it by machineName.
            string directory = ReplicationConfigUtil.GetExportDirectoryName(cacheMachineUid.ToString());
            // Old data, format and archive files are cleared first so that pieces from an earlier
            // export are not packed again.
            foreach (string pattern in new[] { "*.fmt", "*.dat", "*.7z*" })
            {
                ReplicationConfigUtil.DeleteFile(directory, pattern, Logging.MyLogger);
            }
            XElement processorElement = XElement.Parse(processors);
            using (ObjectContext context = Open(prmDatabase))
            {
                foreach (XElement table in XElement.Parse(tableToProcess).Elements("table"))
                {
                    string name = (string)table.Attribute("name");
                    // Each table element is copied into its own <tables> wrapper so that its
                    // processor is looked up for that table alone.
                    string procedure = ExportProcessSP(new XElement("tables", new XElement(table)).ToString(), processorElement);
                    // Tables without a name or without an export procedure are skipped and produce
                    // no files.
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(procedure))
                    {
                        continue;
                    }
                    // Each table writes name.dat and name.fmt in the export directory; these are
                    // the files ImportData looks for on the other side.
                    Execute(context, procedure, "@TableName", name, "@DataFile", Path.Combine(directory, name + ".dat"), "@FormatFile", Path.Combine(directory, name + ".fmt"));
                }
            }
            // The archive name is the machine uid as 32 hex digits without hyphens, an underscore,
            // and the UTC time to the second, so two exports within one second share a name.
            string fileName = string.Format(CultureInfo.InvariantCulture, "{0:N}_{1:yyyyMMddHHmmss}", cacheMachineUid, DateTime.UtcNow);
            // Zip packs the directory into pieces of up to zipFileSize bytes and returns their
            // names and the packing result through the two outs.
            Zip(directory, fileName, zipFileSize, Logging.MyLogger, out compressedFileName, out compressData);
        }

        /// <summary>A piece of an export, in Base64.</summary>
        public void LoadFile(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string fileName, out string data)
        {
            data = LoadDataFile(fileName, Logging.MyLogger);
        }

        /// <summary>Deletes the pieces of the &lt;files&gt; list.</summary>
        public void DeleteFile(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string fileNames)
        {
            // Only names inside a <files> list are taken; any other text deletes nothing.
            ReplicationConfigUtil.DeleteFile(FileNames(fileNames), Logging.MyLogger);
        }

        /// <summary>The rows of the table whose column has the value, as a change set; empty when none.</summary>
        public string GetReferencedKeyValue(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, string columnName, object objectValue, long lastSyncReceivedAnchor)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // One column/value lookup through the row procedure; a null or non-string result
                // becomes an empty string.
                return Execute(context, "Replication_GetRows", "@TableName", tableName, "@ColumnName", columnName, "@Value", objectValue) as string ?? string.Empty;
            }
        }

        /// <summary>
        /// The records that &lt;root&gt;&lt;object tableName&gt;&lt;table name value/&gt;&lt;/object&gt; names by
        /// table and key, each object with its rows as a change set; empty for no object.
        /// </summary>
        public string GetObjectXML(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string objectToRetrieveXML)
        {
            // The element's own name is ignored: the value is matched against the primary key
            // column of the object's table, taken from the entity map.
            return RetrieveObjects(prmDatabase, objectToRetrieveXML, (table, column, value) => new[] { KeyColumn(table), value });
        }

        /// <summary>As GetObjectXML, with each &lt;table name value/&gt; naming a column of the object's table and its value.</summary>
        public string GetObjectByFilterXML(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string objectToRetrieveXML)
        {
            // The element's name is used as the column to match, so the caller picks any column of
            // the object's table.
            return RetrieveObjects(prmDatabase, objectToRetrieveXML, (table, column, value) => new[] { column, value });
        }

        /// <summary>As GetObjectByFilterXML, for the rows of the cache machine (its CacheMachineUid column).</summary>
        public string GetCacheMachineReferenced(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string objectToRetrieveXML)
        {
            // Both the element's name and value are ignored; every lookup matches the
            // CacheMachineUid column to this machine's uid. So each <table> element under an
            // object fetches the same rows.
            return RetrieveObjects(prmDatabase, objectToRetrieveXML, (table, column, value) => new[] { "CacheMachineUid", cacheMachineUid.ToString() });
        }

        /// <summary>
        /// The replication rules as stored in this database's settings; empty when the rule row is
        /// missing.
        /// </summary>
        public string LoadReplicationRuleXml(DBContext prmDatabase, string machineName)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                return Setting(context, ReplicationRuleConfig.RuleConfigSetting)?.XmlValue ?? string.Empty;
            }
        }

        public string GetChanges(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, long fromAnchor, long toAnchor)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                return Execute(context, "Replication_GetChanges", "@TableName", tableName, "@FromVersion", fromAnchor, "@ToVersion", toAnchor,
                    "@ExcludedContext", cacheMachineUid.ToString()) as string ?? string.Empty;
            }
        }

        public int ApplyChanges(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, string changes)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                return Convert.ToInt32(Execute(context, "Replication_ApplyChanges", "@TableName", tableName, "@Data", changes, "@Context", cacheMachineUid.ToString()) ?? 0, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Closes a queue item with the given status and error text; an unknown uid does nothing.
        /// </summary>
        public void RecordChangesComplete(DBContext prmDatabase, string machineName, Guid cacheMachineUid, Guid replicationQueueUid, ReplicationQueueStatus status, string exception)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                ReplicationQueue item = new ReplicationQueueFactory(context).FindObject(replicationQueueUid);
                if (item == null)
                {
                    return;
                }
                item.Status = (int)status;
                item.ErrorMessage = exception;
                item.LastModifiedDate = DateTime.UtcNow;
                context.SaveChanges(true, 3636);
            }
        }

        /// <summary>Writes the machine's status; a null statusMessage leaves the status type and message as they are.</summary>
        public void UpdateReplicationStatus(DBContext prmDatabase, string machineName, Guid cacheMachineUid, ReplicationStatusType statusType, string statusMessage, string connectionStatus, bool? isUpload, DateTime? startDateTime, DateTime? completeDateTime, DateTime? logonAt)
        {
            // A null statusMessage turns the type into null, and WriteReplicationStatus then
            // leaves both type and message untouched. An empty string still writes both.
            WriteReplicationStatus(prmDatabase, cacheMachineUid, statusMessage == null ? (ReplicationStatusType?)null : statusType, statusMessage, connectionStatus, isUpload, startDateTime, completeDateTime, logonAt);
        }

        #endregion

        #region Cache server (local) members

        /// <summary>
        /// Hands the patient list to LoadPatientsToPurge with the machine's uid and returns its
        /// result unchanged.
        /// </summary>
        public string GetPatientsToPurge(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string patientXML)
        {
            return LoadPatientsToPurge(prmDatabase, cacheMachineUid, patientXML);
        }

        public bool IsSqlChangeTrackingEnabled(DBContext prmDatabase, string machineName, bool isCacheServer, out string error)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // A null result from the procedure counts as not enabled.
                bool enabled = Convert.ToBoolean(Execute(context, "Replication_IsChangeTrackingEnabled") ?? false, CultureInfo.InvariantCulture);
                error = enabled ? string.Empty : string.Format("Change tracking is not enabled in '{0}' database.", prmDatabase.Database);
                return enabled;
            }
        }

        /// <summary>Turns change tracking on for the replicated tables, except those of tableToDisableSqlChangeTrackingXML.</summary>
        public void EnableSqlChangeTrackingWithOverrideSetting(DBContext prmDatabase, string machineName, bool isCacheServer, int retentionPeriod, string tableToDisableSqlChangeTrackingXML)
        {
            // Names to leave out are compared ignoring case; null or empty XML leaves out nothing.
            HashSet<string> disabled = new HashSet<string>(string.IsNullOrEmpty(tableToDisableSqlChangeTrackingXML)
                ? Enumerable.Empty<string>()
                : XElement.Parse(tableToDisableSqlChangeTrackingXML).Elements("table").Select(t => (string)t.Attribute("name")), StringComparer.OrdinalIgnoreCase);
            // The procedure gets <tables><table name="..."/>...</tables>, listing only the tables
            // that stay tracked.
            string tables = new XElement("tables", ReplicationTables(prmDatabase).Where(t => !disabled.Contains(t))
                .Select(t => new XElement("table", new XAttribute("name", t)))).ToString();
            using (ObjectContext context = Open(prmDatabase))
            {
                Execute(context, "Replication_EnableChangeTracking", "@RetentionPeriod", retentionPeriod, "@Tables", tables);
            }
        }

        /// <summary>The database's configuration of the machine: &lt;CacheMachine CacheMachineUid Name/&gt;.</summary>
        public string LoadCacheMachineConfiguration(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                ListCacheMachine machine = new ListCacheMachineFactory(context).FindObject(cacheMachineUid);
                // When the machine has no row here, the given machineName stands in for the name,
                // so the element always has both attributes.
                return new XElement("CacheMachine", new XAttribute("CacheMachineUid", cacheMachineUid), new XAttribute("Name", machine?.Name ?? machineName)).ToString();
            }
        }

        public bool IsGlobalReplicationComplete(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // The row is per machine; a missing row or a false BoolValue both mean not
                // complete.
                ReplicationSettings setting = Setting(context, ReplicationClientRegistration.GlobalReplicationComplete, cacheMachineUid);
                return setting != null && setting.BoolValue;
            }
        }

        /// <summary>Marks the machine's first (global) replication complete, now.</summary>
        public void SetGlobalReplicationComplete(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // An existing row is updated in place rather than duplicated, so calling this
                // again only moves the time forward.
                ReplicationSettings setting = Setting(context, ReplicationClientRegistration.GlobalReplicationComplete, cacheMachineUid);
                if (setting == null)
                {
                    setting = new ReplicationSettingsFactory(context).CreateObject();
                    setting.Name = ReplicationClientRegistration.GlobalReplicationComplete;
                    setting.GuidValue = cacheMachineUid;
                }
                setting.BoolValue = true;
                setting.DateTimeValue = DateTime.UtcNow;
                context.SaveChanges(true, 3636);
            }
        }

        public bool HasSTSReconfigInfo(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                return Setting(context, STSReconfigInfoSetting, cacheMachineUid) != null;
            }
        }

        /// <summary>Whether the reconfiguration the database holds for the machine is the machine's configuration now.</summary>
        public bool ValidateSTSCacheMachineConfig(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            string expected;
            using (ObjectContext context = Open(prmDatabase))
            {
                // Read in its own context, which is closed before LoadCacheMachineConfiguration
                // opens another.
                expected = Setting(context, STSReconfigInfoSetting, cacheMachineUid)?.XmlValue;
            }
            if (string.IsNullOrEmpty(expected))
            {
                return false;
            }
            // XNode.DeepEquals also compares attribute order and exact text. The stored element
            // must list CacheMachineUid before Name, with the uid in the same lowercase hyphenated
            // form, and the name must match case exactly.
            return XNode.DeepEquals(XElement.Parse(expected), XElement.Parse(LoadCacheMachineConfiguration(prmDatabase, machineName, cacheMachineUid)));
        }

        /// <summary>True when the database is registered as the cache of that machine.</summary>
        public bool IsCacheServer(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // Requires the registration row for this specific uid, unlike IsReplicatedDB.
                ReplicationSettings setting = Setting(context, IsCacheServerSetting, cacheMachineUid);
                return setting != null && setting.BoolValue;
            }
        }

        /// <summary>True when the database is registered as a cache (it takes part in replication).</summary>
        public bool IsReplicatedDB(DBContext prmDatabase, string machineName)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // Any IsCacheServer row with a true BoolValue counts, whatever machine uid it
                // carries.
                return new ReplicationSettingsFactory(context).FindFirst("Name = {0} AND BoolValue = {1}", IsCacheServerSetting, true) != null;
            }
        }

        /// <summary>Saves the master's row of the machine (a change set) and records the database as that machine's cache.</summary>
        public void SaveCacheMachineXML(DBContext prmDatabase, string machineName, bool isUpload, string cacheMachineXML)
        {
            // Null or empty input does nothing, including no registration.
            if (string.IsNullOrEmpty(cacheMachineXML))
            {
                return;
            }
            // The uid is read from the CacheMachineUid child of the first ListCacheMachine
            // element. With no such element it is Guid.Empty, and a malformed value makes
            // Guid.Parse throw before anything is written.
            Guid cacheMachineUid = XElement.Parse(cacheMachineXML).Elements("ListCacheMachine")
                .Select(e => Guid.Parse((string)e.Element("CacheMachineUid"))).FirstOrDefault();
            using (ObjectContext context = Open(prmDatabase))
            {
                // The row is applied under the machine's own uid as @Context, the same context
                // ApplyChanges uses for that machine.
                Execute(context, "Replication_ApplyChanges", "@TableName", "ListCacheMachine", "@Data", cacheMachineXML, "@Context", cacheMachineUid.ToString());
            }
            RecordServerMode(prmDatabase, cacheMachineUid);
        }

        /// <summary>
        /// The master's download tables with this cache's own settings of them applied
        /// (Replication.LocalDownloadTableConfig: a table with Enabled="false" is left out, other
        /// attributes replace the master's).
        /// </summary>
        public void LoadDownloadSetting(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string downloadTableConfig, out string downloadSetting)
        {
            XElement tables = XElement.Parse(downloadTableConfig);
            string local;
            using (ObjectContext context = Open(prmDatabase))
            {
                local = Setting(context, LocalDownloadTableConfigSetting)?.XmlValue;
            }
            if (!string.IsNullOrEmpty(local))
            {
                foreach (XElement own in XElement.Parse(local).Elements("table"))
                {
                    // Tables are matched by exact, case-sensitive name. ToList takes a copy so a
                    // table can be removed while looping.
                    foreach (XElement table in tables.Elements("table").Where(t => (string)t.Attribute("name") == (string)own.Attribute("name")).ToList())
                    {
                        // Enabled="false" in any letter case drops the table and ignores its other
                        // local attributes.
                        if (string.Equals((string)own.Attribute("Enabled"), "false", StringComparison.OrdinalIgnoreCase))
                        {
                            table.Remove();
                            continue;
                        }
                        // Every other local attribute overwrites or adds to the master's. Example:
                        // master <table name="X" size="10"/> with local <table name="X" size="5"
                        // mode="a"/> becomes <table name="X" size="5" mode="a"/>.
                        foreach (XAttribute attribute in own.Attributes().Where(a => a.Name != "name" && a.Name != "Enabled"))
                        {
                            table.SetAttributeValue(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
            downloadSetting = tables.ToString();
        }

        /// <summary>Writes a downloaded piece (Base64) into this machine's export directory under its file name.</summary>
        public void SaveFile(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string fileName, string data)
        {
            string directory = ReplicationConfigUtil.GetExportDirectoryName(machineName);
            // Only the last part of fileName is kept, so the piece is written directly in the
            // export directory; an existing file of that name is overwritten. Invalid Base64
            // throws before anything is written.
            File.WriteAllBytes(Path.Combine(directory, Path.GetFileName(fileName)), Convert.FromBase64String(data));
        }

        /// <summary>Unpacks the pieces of the &lt;files&gt; list in this machine's export directory there, then deletes them.</summary>
        public void ExtractFile(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string processors, string fileNames)
        {
            string directory = ReplicationConfigUtil.GetExportDirectoryName(machineName);
            // Piece paths are rebuilt in the export directory and sorted by ordinal name. The
            // first of them is the one the extractor opens, and the other pieces are expected to
            // sit beside it.
            List<string> pieces = FileNames(fileNames).Select(f => Path.Combine(directory, Path.GetFileName(f))).OrderBy(f => f, StringComparer.Ordinal).ToList();
            if (pieces.Count == 0)
            {
                return;
            }
            // Extraction writes the packed files into the same directory that ImportData reads
            // from.
            using (var extractor = new SevenZip.SevenZipExtractor(pieces[0]))
            {
                extractor.ExtractArchive(directory);
            }
            // Pieces are deleted only after extraction returns; if it throws, they stay for a
            // retry.
            ReplicationConfigUtil.DeleteFile(pieces, Logging.MyLogger);
        }

        /// <summary>
        /// Imports each table of tableToProcess from this machine's export directory with its
        /// processor's procedure (written as the machine's replication), then deletes its files.
        /// </summary>
        public void ImportData(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string processors, string tableToProcess)
        {
            string directory = ReplicationConfigUtil.GetExportDirectoryName(machineName);
            XElement processorElement = XElement.Parse(processors);
            using (ObjectContext context = Open(prmDatabase))
            {
                foreach (XElement table in XElement.Parse(tableToProcess).Elements("table"))
                {
                    string name = (string)table.Attribute("name");
                    // Unlike ExportData, the processor's import procedure is looked up here, again
                    // for a one-table <tables> wrapper.
                    string procedure = ProcessSP(new XElement("tables", new XElement(table)).ToString(), processorElement);
                    string dataFile = Path.Combine(directory, name + ".dat");
                    string formatFile = Path.Combine(directory, name + ".fmt");
                    // Tables without a procedure or without a data file are skipped, so a partial
                    // download imports only what arrived.
                    if (string.IsNullOrEmpty(procedure) || !File.Exists(dataFile))
                    {
                        continue;
                    }
                    // The machine's uid goes as @Context, as for ApplyChanges. Files are deleted
                    // only after the import returns, so a failing table keeps its files and stops
                    // the tables after it.
                    Execute(context, procedure, "@TableName", name, "@DataFile", dataFile, "@FormatFile", formatFile, "@Context", cacheMachineUid.ToString());
                    ReplicationConfigUtil.DeleteFile(new List<string> { dataFile, formatFile }, Logging.MyLogger);
                }
            }
        }

        public void DeleteDownloadFileInfo(DBContext prmDatabase, string machineName, Guid cacheMachineUid)
        {
            DeleteSettings(prmDatabase, DownloadFileInfoSetting, cacheMachineUid);
        }

        /// <summary>When the current download started and its list of pieces; null and empty when none is going on.</summary>
        public void LoadDownloadFileInfo(DBContext prmDatabase, string machineName, Guid cacheMachineUid, out DateTime? downloadStartDateTime, out string fileNames)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                ReplicationSettings info = Setting(context, DownloadFileInfoSetting, cacheMachineUid);
                // With no row, both outs report that no download is running: a null time and an
                // empty list.
                downloadStartDateTime = info?.DateTimeValue;
                fileNames = info?.XmlValue ?? string.Empty;
            }
        }

        /// <summary>Records the download's list of pieces; an empty list starts a new download (its start time is now).</summary>
        public void UpdateDownloadFileInfo(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string fileNames)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                ReplicationSettings info = Setting(context, DownloadFileInfoSetting, cacheMachineUid);
                if (info == null)
                {
                    info = new ReplicationSettingsFactory(context).CreateObject();
                    info.Name = DownloadFileInfoSetting;
                    info.GuidValue = cacheMachineUid;
                }
                // The start time is reset when the list is empty or no time was stored; later
                // non-empty updates keep the first time. Example: "" at the start stamps now, then
                // "<files>...</files>" keeps that stamp.
                if (string.IsNullOrEmpty(fileNames) || !info.DateTimeValue.HasValue)
                {
                    info.DateTimeValue = DateTime.UtcNow;
                }
                // A null list is stored as an empty string, which also reads back as no pieces.
                info.XmlValue = fileNames ?? string.Empty;
                context.SaveChanges(true, 3636);
            }
        }

        /// <summary>
        /// Applies the delete and merge items of &lt;root&gt;&lt;MergeItem|DeleteItem&gt;&lt;object .../&gt; to the
        /// database in order, as the machine's replication, adding each applied item's queue uid to
        /// processed. The first item that fails stops the rest; its exception is thrown.
        /// </summary>
        public void ApplyDeleteOrMerge(DBContext prmDatabase, string machineName, Guid cacheMachineUid, bool isUpload, string deleteOrMergeXml, List<Guid> processed, out string errorSummaryXml)
        {
            errorSummaryXml = string.Empty;
            XElement root = XElement.Parse(deleteOrMergeXml);
            using (ObjectContext context = Open(prmDatabase))
            {
                // MergeItem and DeleteItem groups are read in document order, and each group's
                // objects in turn, so deletes and merges keep the order the XML gives.
                foreach (XElement item in root.Elements().Where(e => e.Name == "MergeItem" || e.Name == "DeleteItem").SelectMany(e => e.Elements("object")))
                {
                    Guid masterObjectUid;
                    // An item is a merge only when its Action is not "Delete" and MasterObjectUid
                    // parses. In every other case a null master uid goes to the procedure, which
                    // then gets DBNull.
                    bool isMerge = (string)item.Attribute("Action") != "Delete" && Guid.TryParse((string)item.Attribute("MasterObjectUid"), out masterObjectUid);
                    Execute(context, "Replication_ApplyDeleteOrMerge", "@TableName", (string)item.Attribute("tableName"), "@ObjectUid", (string)item.Attribute("ObjectUid"),
                        "@MasterObjectUid", isMerge ? (string)item.Attribute("MasterObjectUid") : null, "@Context", cacheMachineUid.ToString());
                    Guid queueUid;
                    // The queue uid is added only after the procedure returns. When an item
                    // throws, processed holds the items before it, and processed must be non-null
                    // once any item carries a parsable uid.
                    if (Guid.TryParse((string)item.Attribute("ReplicationQueueUid"), out queueUid))
                    {
                        processed.Add(queueUid);
                    }
                }
            }
        }

        /// <summary>Deletes, as the machine's replication, the rows of the table that belong to the patient (filter: the table's &lt;Patient&gt; rule; none: the row of that key).</summary>
        public void PurgeObject(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, string filter, Guid objectUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // Filter, object uid and machine context go to the purge procedure as given; a
                // null filter arrives as DBNull.
                Execute(context, "Replication_PurgeTable", "@TableName", tableName, "@Filter", filter, "@ObjectUid", objectUid, "@Context", cacheMachineUid.ToString());
            }
        }

        /// <summary>The database's change tracking version.</summary>
        public long GetCurrentVersion(DBContext prmDatabase)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // A null result reads as version 0.
                return Convert.ToInt64(Execute(context, "Replication_GetCurrentVersion") ?? 0L, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Writes the machine's ReplicationStatus row: the type and message when a type is given, the
        /// connection status when one is given, the phase's start or end, the logon time.
        /// </summary>
        public void WriteReplicationStatus(DBContext prmDatabase, Guid cacheMachineUid, ReplicationStatusType? statusType, string statusMessage, string connectionStatus, bool? isUpload, DateTime? startDateTime, DateTime? completeDateTime, DateTime? logonAt)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                var factory = new ReplicationStatusFactory(context);
                // The status row is keyed by the machine's uid and created on first write.
                ReplicationStatus status = factory.FindObject(cacheMachineUid) ?? factory.CreateObject(cacheMachineUid);
                if (statusType.HasValue)
                {
                    status.StatusType = (int)statusType.Value;
                    status.StatusMessage = statusMessage;
                }
                if (connectionStatus != null)
                {
                    status.ConnectionStatus = connectionStatus;
                }
                // A null isUpload touches neither phase. Within a phase, a null start or end keeps
                // the stored value, so the end of a phase can be written without clearing its
                // start.
                if (isUpload == true)
                {
                    status.UploadStartDateTime = startDateTime ?? status.UploadStartDateTime;
                    status.UploadCompleteDateTime = completeDateTime ?? status.UploadCompleteDateTime;
                }
                else if (isUpload == false)
                {
                    status.DownloadStartDateTime = startDateTime ?? status.DownloadStartDateTime;
                    status.DownloadCompleteDateTime = completeDateTime ?? status.DownloadCompleteDateTime;
                }
                // A null logonAt keeps the last logon time.
                if (logonAt.HasValue)
                {
                    status.LastLogonAt = logonAt;
                }
                status.LastModifiedDate = DateTime.UtcNow;
                context.SaveChanges(true, 3636);
            }
        }

        /// <summary>The machine's last connection problem that the database holds; empty when none.</summary>
        public string GetConnectionStatus(DBContext prmDatabase, Guid cacheMachineUid)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                return new ReplicationStatusFactory(context).FindObject(cacheMachineUid)?.ConnectionStatus ?? string.Empty;
            }
        }

        #endregion

        /// <summary>Nothing is held between calls.</summary>
        public void Dispose()
        {
        }

        private ObjectContext Open(IDBContext prmDatabase)
        {
            // Contexts are requested under this type's full name; every caller disposes the
            // context it opens.
            return prmDatabase.GetObjectContext(GetType().ToString(), true);
        }

        private static ReplicationSettings Setting(ObjectContext context, string name)
        {
            // Rows are matched by name only; if several share the name, the first row FindFirst
            // returns is used.
            return new ReplicationSettingsFactory(context).FindFirst("Name = {0}", name);
        }

        private static ReplicationSettings Setting(ObjectContext context, string name, Guid guidValue)
        {
            return new ReplicationSettingsFactory(context).FindFirst("Name = {0} AND GuidValue = {1}", name, guidValue);
        }

        private void DeleteSettings(IDBContext prmDatabase, string name, Guid guidValue)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                // Every matching row is deleted, duplicates included; the save runs only when
                // something was marked for deletion.
                foreach (ReplicationSettings setting in new ReplicationSettingsFactory(context).Find("Name = {0} AND GuidValue = {1}", name, guidValue).ToList())
                {
                    setting.Delete();
                }
                if (context.HasChanges)
                {
                    context.SaveChanges(true, 3636);
                }
            }
        }

        /// <summary>Runs a procedure of the database with "@name", value pairs; its first value, or null.</summary>
        private static object Execute(ObjectContext context, string procedure, params object[] nameValuePairs)
        {
            var command = new DbObjectContextCommand(procedure);
            // Arguments are read in name/value pairs, and an odd last argument is dropped.
            // Example: ("@A", 1, "@B") adds only @A. Null values are sent as DBNull.
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                command.AddParameter((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value);
            }
            // The first column of the first row is returned, so every procedure called through
            // here hands its result back as that single value.
            return context.ExecuteScalar(command);
        }

        private static ListCacheMachine ActiveMachine(ObjectContext context, string machineName)
        {
            // Among rows of that name, the first that is not inactive is returned; inactive rows
            // are never returned.
            return new ListCacheMachineFactory(context).Find("Name = {0}", machineName).FirstOrDefault(m => !m.Inactive);
        }

        /// <summary>The uid of the machine of that name: its active row here, else the cache machine the database was registered for.</summary>
        private static Guid MachineUid(ObjectContext context, string machineName)
        {
            ListCacheMachine machine = ActiveMachine(context, machineName);
            if (machine != null)
            {
                return machine.CacheMachineUid;
            }
            // The fallback registration row is taken whatever name the cache was registered under,
            // so on a database with one registration this yields that registration's uid.
            ReplicationSettings setting = new ReplicationSettingsFactory(context)
                .FindFirst("Name = {0} AND BoolValue = {1} AND GuidValue != null", IsCacheServerSetting, true);
            return setting == null ? Guid.Empty : setting.GuidValue;
        }

        /// <summary>The tables that replicate in either direction, by the rules in force (this database's when none are loaded yet).</summary>
        private static List<string> ReplicationTables(DBContext prmDatabase)
        {
            XmlDocument rules;
            try
            {
                // When the rules are not loaded, they are loaded from this database and fetched
                // once more; a second failure propagates.
                rules = ReplicationRuleConfig.GetConfigXmlWithEntityMapValidation();
            }
            catch (ReplicationConfigurationException)
            {
                ReplicationRuleConfig.LoadReplicationConfig(prmDatabase, false);
                rules = ReplicationRuleConfig.GetConfigXmlWithEntityMapValidation();
            }
            // Tables of both rule directions are merged, and a name in both is kept once, compared
            // ignoring case.
            return ReplicationRuleConfig.GetTables(rules, true).Concat(ReplicationRuleConfig.GetTables(rules, false))
                .Select(t => t.GetAttribute("name")).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static string KeyColumn(string tableName)
        {
            // The entity map must know the table; the primary key column name is what key lookups
            // match against.
            return ObjectContext.EntityMapFactory.GetMap(tableName).PrimaryKeyColumn;
        }

        private static List<string> FileNames(string fileNames)
        {
            // Only text that starts exactly with "<files", with no leading space, is parsed;
            // anything else gives an empty list. File elements without a name are dropped.
            if (string.IsNullOrEmpty(fileNames) || !fileNames.StartsWith("<files"))
            {
                return new List<string>();
            }
            return XElement.Parse(fileNames).Elements("file").Select(f => (string)f.Attribute("name")).Where(n => !string.IsNullOrEmpty(n)).ToList();
        }

        /// <summary>
        /// The objects of &lt;root&gt;&lt;object tableName&gt;&lt;table name value/&gt;: for each, the rows whose
        /// column (chosen by select from the table, the element's name and value) has the value,
        /// under &lt;root&gt;&lt;object tableName&gt; as a change set.
        /// </summary>
        private string RetrieveObjects(DBContext prmDatabase, string objectToRetrieveXML, Func<string, string, string, string[]> select)
        {
            // Input must begin with "<root>" exactly, so a root with attributes or leading
            // whitespace returns empty.
            if (string.IsNullOrEmpty(objectToRetrieveXML) || !objectToRetrieveXML.StartsWith("<root>"))
            {
                return string.Empty;
            }
            var result = new XElement("root");
            using (ObjectContext context = Open(prmDatabase))
            {
                foreach (XElement item in XElement.Parse(objectToRetrieveXML).Elements("object"))
                {
                    string tableName = (string)item.Attribute("tableName");
                    // An object element is added for each requested object even when no rows are
                    // found. The result is empty only when the input holds no object elements.
                    var found = new XElement("object", new XAttribute("tableName", tableName ?? string.Empty));
                    foreach (XElement table in item.Elements("table"))
                    {
                        // select returns the column as index 0 and the value as index 1.
                        string[] filter = select(tableName, (string)table.Attribute("name"), (string)table.Attribute("value"));
                        string rows = Execute(context, "Replication_GetRows", "@TableName", tableName, "@ColumnName", filter[0], "@Value", filter[1]) as string;
                        if (!string.IsNullOrEmpty(rows))
                        {
                            // Each non-empty row result must itself be well-formed XML, since it
                            // is parsed and nested under its object.
                            found.Add(XElement.Parse(rows));
                        }
                    }
                    result.Add(found);
                }
            }
            return result.HasElements ? result.ToString() : string.Empty;
        }

        /// <summary>The pending queue items of the machine with one of the actions (of one record when tableName is given) as &lt;root&gt;&lt;object/&gt;; empty when none.</summary>
        private string QueueItemsXml(DBContext prmDatabase, Guid cacheMachineUid, string[] actions, string tableName, object objectValue)
        {
            using (ObjectContext context = Open(prmDatabase))
            {
                Guid objectUid = Guid.Empty;
                // One-record mode needs a table name and an objectValue that reads as a non-empty
                // Guid. Example: a Guid string narrows the list; "abc" or Guid.Empty returns every
                // pending item with those actions.
                bool oneRecord = !string.IsNullOrEmpty(tableName) && objectValue != null && Guid.TryParse(Convert.ToString(objectValue, CultureInfo.InvariantCulture), out objectUid) && !objectUid.Equals(Guid.Empty);
                // Machine and Pending status are filtered in the query. Action, table name
                // (case-sensitive) and object uid are filtered in memory, and items without a
                // CreatedDate sort first.
                List<ReplicationQueue> items = new ReplicationQueueFactory(context)
                    .Find("CacheMachineUid = {0} AND Status = {1}", cacheMachineUid, (int)ReplicationQueueStatus.Pending)
                    .Where(q => actions.Contains(q.Action) && (!oneRecord || (q.TableName == tableName && q.ObjectUid.Equals(objectUid))))
                    .OrderBy(q => q.CreatedDate ?? DateTime.MinValue)
                    .ToList();
                if (items.Count == 0)
                {
                    return string.Empty;
                }
                return new XElement("root", items.Select(q =>
                {
                    var item = new XElement("object",
                        new XAttribute("tableName", q.TableName ?? string.Empty),
                        new XAttribute("ReplicationQueueUid", q.ReplicationQueueUid),
                        new XAttribute("ObjectUid", q.ObjectUid),
                        new XAttribute("Action", q.Action ?? string.Empty),
                        new XElement("table", new XAttribute("name", q.TableName ?? string.Empty), new XAttribute("value", q.ObjectUid)));
                    if (q.MasterObjectUid.HasValue)
                    {
                        item.Add(new XAttribute("MasterObjectUid", q.MasterObjectUid.Value));
                    }
                    if (q.CreatedDate.HasValue)
                    {
                        // CreatedDate is written in the round-trip "o" format so it parses back
                        // exactly; MasterObjectUid appears only when the item has one.
                        item.Add(new XAttribute("CreatedDate", q.CreatedDate.Value.ToString("o", CultureInfo.InvariantCulture)));
                    }
                    return item;
                })).ToString();
            }
        }
    }
}
