using System;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// One table's changes of a replication pass, ready to be saved on the other side.
    /// </summary>
    public class ReplicationSyncTableEventArgs : EventArgs
    {
        public ReplicationSyncTableEventArgs(Guid cacheMachineUid, string tableName, bool isUpload, string changes, long anchor)
        {
            CacheMachineUid = cacheMachineUid;
            TableName = tableName;
            IsUpload = isUpload;
            Changes = changes;
            Anchor = anchor;
        }

        public Guid CacheMachineUid { get; }

        public string TableName { get; }

        /// <summary>True when the changes go from the cache to the master.</summary>
        public bool IsUpload { get; }

        /// <summary>The change set (rows and deletes as DataSet XML); empty when nothing changed.</summary>
        public string Changes { get; }

        /// <summary>The change tracking version that the changes reach, recorded once they are saved.</summary>
        public long Anchor { get; }
    }
}
