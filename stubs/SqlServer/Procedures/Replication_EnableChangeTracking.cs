// Stand-in for SQL Server: procedure Replication_EnableChangeTracking (ALTER DATABASE/TABLE ... ENABLE CHANGE_TRACKING).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Turns change tracking on for the database (@RetentionPeriod days) and for each table of
    /// @Tables (&lt;tables&gt;&lt;table name=".."/&gt;&lt;/tables&gt;). Returns the tables now tracked.
    /// </summary>
    [StoredProcedure("Replication_EnableChangeTracking")]
    internal sealed class Replication_EnableChangeTracking : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            int retention = (int)ReplicationChangeSet.Number(parameters, "RetentionPeriod", 2);
            string tables = ReplicationChangeSet.Text(parameters, "Tables");
            List<string> names = string.IsNullOrEmpty(tables)
                ? new List<string>()
                : XElement.Parse(tables).Elements("table").Select(t => (string)t.Attribute("name")).Where(n => !string.IsNullOrEmpty(n)).ToList();
            foreach (string name in names)
            {
                ReplicationChangeSet.Table(db, name);
            }
            db.ChangeTracking.Enable(retention, names);
            return names.Count;
        }
    }
}
