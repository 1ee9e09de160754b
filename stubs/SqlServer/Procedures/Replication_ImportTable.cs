// Stand-in for SQL Server: procedure Replication_ImportTable (bcp in / BULK INSERT of an exported table, WITH CHANGE_TRACKING_CONTEXT).
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Reads the rows that Replication_ExportTable wrote (@FormatFile, @DataFile) into @TableName with
    /// the change context @Context: each row replaces the row of its key or is added. Returns the
    /// rows read; 0 when the data file is missing.
    /// </summary>
    [StoredProcedure("Replication_ImportTable")]
    internal sealed class Replication_ImportTable : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            DataTable table = ReplicationChangeSet.Table(db, ReplicationChangeSet.Text(parameters, "TableName"));
            string dataFile = ReplicationChangeSet.Text(parameters, "DataFile");
            if (!File.Exists(dataFile))
            {
                return 0;
            }
            var file = new DataTable();
            file.ReadXmlSchema(ReplicationChangeSet.Text(parameters, "FormatFile"));
            file.ReadXml(dataFile);
            var rows = new List<XElement>();
            foreach (DataRow row in file.Rows)
            {
                rows.Add(ReplicationChangeSet.RowElement(row));
            }
            ReplicationChangeSet.Apply(db, ReplicationChangeSet.Document(rows), ReplicationChangeSet.Text(parameters, "Context"));
            return rows.Count;
        }
    }
}
