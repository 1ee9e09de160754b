using System;
using System.Collections.Generic;
using cyviRix.Framework.Context;
using log4net;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// Moves a cache machine's data in one pass: the changes of the replicated tables up to the
    /// pass's anchors, and the purge of a patient from the cache.
    /// </summary>
    public interface IReplicationDataRetriever : IDisposable
    {
        /// <summary>When the pass started; recorded with the queue items it applies.</summary>
        DateTime? ProcessStartDateTime { get; set; }

        /// <summary>Per table, the change tracking version the pass goes up to.</summary>
        Dictionary<string, long> ProcessSyncReceivedAnchors { get; set; }

        bool SkipCreateConflictMessage { get; set; }

        /// <summary>Gets the changes of each replicated table, cache to master (isUpload) or master to cache.</summary>
        void GetChanges(PRMServerPairContext servers, Guid cacheMachineUid, bool isUpload, ILog logger);

        /// <summary>Removes a patient (tableName "Person", its uid) and the rows that belong to it from the cache.</summary>
        void Purge(PRMServerPairContext servers, Guid cacheMachineUid, string tableName, Guid objectUid);
    }
}
