// Stand-in for SQL Server: procedure Replication_ExportTable (bcp out of a table: a format file and a data file).
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Writes the rows of @TableName to @DataFile and the table's format (its columns and types) to
    /// @FormatFile, as bcp does on the database server. Returns the rows written.
    /// </summary>
    [StoredProcedure("Replication_ExportTable")]
    internal sealed class Replication_ExportTable : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            DataTable table = ReplicationChangeSet.Table(db, ReplicationChangeSet.Text(parameters, "TableName"));
            DataTable copy = table.Clone();
            foreach (DataRow row in ProcedureRows.Rows(db, table.TableName))
            {
                copy.ImportRow(row);
            }
            string dataFile = ReplicationChangeSet.Text(parameters, "DataFile");
            string formatFile = ReplicationChangeSet.Text(parameters, "FormatFile");
            Directory.CreateDirectory(Path.GetDirectoryName(dataFile));
            copy.WriteXmlSchema(formatFile);
            copy.WriteXml(dataFile, XmlWriteMode.IgnoreSchema);
            return copy.Rows.Count;
        }
    }
}
