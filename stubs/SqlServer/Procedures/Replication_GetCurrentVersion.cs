// Stand-in for SQL Server: procedure Replication_GetCurrentVersion (SELECT CHANGE_TRACKING_CURRENT_VERSION()).
using System.Collections.Generic;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>The database's change tracking version: a bigint, 0 before any tracked change.</summary>
    [StoredProcedure("Replication_GetCurrentVersion")]
    internal sealed class Replication_GetCurrentVersion : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            return db.ChangeTracking.CurrentVersion;
        }
    }
}
