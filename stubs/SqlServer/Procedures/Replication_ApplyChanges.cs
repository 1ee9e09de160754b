// Stand-in for SQL Server: procedure Replication_ApplyChanges (MERGE/DELETE of a change set WITH CHANGE_TRACKING_CONTEXT).
using System.Collections.Generic;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Writes the change set @Data (rows replace the rows of their key, deletes remove theirs) with
    /// the change context @Context, all or nothing. Returns the rows written.
    /// </summary>
    [StoredProcedure("Replication_ApplyChanges")]
    internal sealed class Replication_ApplyChanges : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            return ReplicationChangeSet.Apply(db, ReplicationChangeSet.Text(parameters, "Data"), ReplicationChangeSet.Text(parameters, "Context"));
        }
    }
}
