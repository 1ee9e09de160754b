// Stand-in for SQL Server: procedure Replication_IsChangeTrackingEnabled (is change tracking on for the database?).
using System.Collections.Generic;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>SELECT whether sys.change_tracking_databases holds this database: a bit.</summary>
    [StoredProcedure("Replication_IsChangeTrackingEnabled")]
    internal sealed class Replication_IsChangeTrackingEnabled : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            return db.ChangeTracking.Enabled;
        }
    }
}
