using System;
using System.Collections.Generic;
using System.ServiceModel;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Replication;
using cyviRix.Prm.BusinessObject;

namespace ApplicationServer.Interfaces
{
    /// <summary>
    /// The replication service of an application server. The master serves it to its cache
    /// servers; a cache server uses the same operations on its own database in process. Every
    /// operation names the database it works on and the machine name of the cache server asking.
    /// </summary>
    [ServiceContract]
    public interface IReplicationUtilities
    {
        /// <summary>Refuses (ReplicationConfigurationException) a cache whose assembly or database versions differ from this server's.</summary>
        [OperationContract]
        void DoVersionCheck(DBContext prmDatabase, string machineName, bool isCacheServer, string businessObjectVersion, string frameworkVersion, string prmDBVersion);

        /// <summary>The patients the master tracks for the cache machine, as &lt;tables&gt;&lt;table CacheMachineUid PatientUid Action CurrentAction PurgeDate/&gt;; empty when none.</summary>
        [OperationContract]
        string GetPatients(DBContext prmDatabase, string machineName, Guid cacheMachineUid);

        [OperationContract]
        void LoadSqlChangeTrackingSetting(DBContext prmDatabase, string machineName, out int retentionPeriod, out string tableToDisableSqlChangeTrackingXML);

        [OperationContract]
        bool ValidateCacheMachineConfig(DBContext prmDatabase, string machineName, string cacheMachineConfig, out string errorMsg);

        [OperationContract]
        void DeleteSTSReconfigInfo(DBContext prmDatabase, string machineName, Guid cacheMachineUid);

        [OperationContract]
        string LoadMigrationXml(DBContext prmDatabase, string machineName, Guid cacheMachineUid);

        /// <summary>The pending merge and delete items of the cache machine (of one record when tableName is given), as &lt;root&gt;&lt;object .../&gt;; empty when none.</summary>
        [OperationContract]
        string LoadMergeItemXml(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, object objectValue);

        [OperationContract]
        void DeleteProcessStartUpInfo(DBContext prmDatabase, string machineName);

        [OperationContract]
        bool GetReplicationInterval(DBContext prmDatabase, string machineName, out int replicationSchedulingTimer);

        [OperationContract]
        void GetCacheMachineXML(DBContext prmDatabase, string machineName, out Guid cacheMachineUid, out string cacheMachineXML);

        /// <summary>The start time and per-table change tracking versions of the machine's current pass, recorded now when there are none and createIfMissing is set.</summary>
        [OperationContract]
        void GetProcessStartUpInfo(DBContext prmDatabase, string machineName, bool createIfMissing, out DateTime processStartupDateTime, out Dictionary<string, long> processStartupSyncVersions);

        [OperationContract]
        void DeleteOverrideProcessStateQueue(DBContext prmDatabase, string machineName, Guid overrideProcessStateQueueUid);

        [OperationContract]
        bool GetCreateConflictMessageSetting(DBContext prmDatabase, string machineName, out bool skipCreateConflictMessage);

        [OperationContract]
        void GetReplicationMode(DBContext prmDatabase, string machineName, out ListCacheMachine.ReplicationModes replicationMode, out ReplicationProcessState? overrideProcessState, out Guid? overrideProcessStateQueueUid);

        [OperationContract]
        void LoadMaintenanceTaskStartTime(DBContext prmDatabase, string machineName, Guid cacheMachineUid, out DateTime? maintenanceTaskStartTime);

        [OperationContract]
        void LoadMaintenanceTaskSetting(DBContext prmDatabase, string machineName, Guid cacheMachineUid, out string maxCompressedFileSize, out string downloadProcessor, out string downloadTableConfig);

        /// <summary>Exports the tables, packs them into pieces of zipFileSize bytes; gives the &lt;files&gt; list and the first piece in Base64.</summary>
        [OperationContract]
        void ExportData(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableToProcess, int zipFileSize, string processors, out string compressedFileName, out string compressData);

        [OperationContract]
        void LoadFile(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string fileName, out string data);

        [OperationContract]
        void DeleteFile(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string fileNames);

        [OperationContract]
        string GetReferencedKeyValue(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, string columnName, object objectValue, long lastSyncReceivedAnchor);

        [OperationContract]
        string GetObjectXML(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string objectToRetrieveXML);

        [OperationContract]
        string GetObjectByFilterXML(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string objectToRetrieveXML);

        [OperationContract]
        string GetCacheMachineReferenced(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string objectToRetrieveXML);

        /// <summary>The replication rules (&lt;tables&gt;) of the database.</summary>
        [OperationContract]
        string LoadReplicationRuleXml(DBContext prmDatabase, string machineName);

        /// <summary>The table's changes with fromAnchor &lt; version &lt;= toAnchor that were not written by replication for this cache machine (every row when fromAnchor is negative), as a change set.</summary>
        [OperationContract]
        string GetChanges(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, long fromAnchor, long toAnchor);

        /// <summary>Writes a change set as the cache machine's replication; returns the rows written.</summary>
        [OperationContract]
        int ApplyChanges(DBContext prmDatabase, string machineName, Guid cacheMachineUid, string tableName, string changes);

        [OperationContract]
        void RecordChangesComplete(DBContext prmDatabase, string machineName, Guid cacheMachineUid, Guid replicationQueueUid, ReplicationQueueStatus status, string exception);

        [OperationContract]
        void UpdateReplicationStatus(DBContext prmDatabase, string machineName, Guid cacheMachineUid, ReplicationStatusType statusType, string statusMessage, string connectionStatus, bool? isUpload, DateTime? startDateTime, DateTime? completeDateTime, DateTime? logonAt);
    }
}
