// Stand-in for SQL Server: procedure Replication_GetChanges (a table's rows changed between two versions, from CHANGETABLE(CHANGES ...)).
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The rows of @TableName whose last change has @FromVersion &lt; version &lt;= @ToVersion and was
    /// not made with the context @ExcludedContext, as a change set: inserted and updated rows with
    /// their current values, deleted rows by key. A negative @FromVersion means the table was never
    /// synchronized: every row is returned. Null when there is nothing.
    /// </summary>
    [StoredProcedure("Replication_GetChanges")]
    internal sealed class Replication_GetChanges : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            string tableName = ReplicationChangeSet.Text(parameters, "TableName");
            long from = ReplicationChangeSet.Number(parameters, "FromVersion", 0);
            long to = ReplicationChangeSet.Number(parameters, "ToVersion", db.ChangeTracking.CurrentVersion);
            string excluded = ReplicationChangeSet.Text(parameters, "ExcludedContext");
            DataTable table = ReplicationChangeSet.Table(db, tableName);
            var elements = new List<XElement>();
            if (from < 0)
            {
                elements.AddRange(ProcedureRows.Rows(db, table.TableName).Select(ReplicationChangeSet.RowElement));
                return ReplicationChangeSet.Document(elements);
            }
            foreach (TrackedChange change in db.ChangeTracking.GetChanges(table.TableName, from, to, excluded))
            {
                DataRow row = table.Rows.Find(change.Key);
                if (change.Operation == 'D' || row == null || row.RowState == DataRowState.Deleted)
                {
                    elements.Add(ReplicationChangeSet.DeleteRow(table.TableName, change.Key));
                }
                else
                {
                    elements.Add(ReplicationChangeSet.RowElement(row));
                }
            }
            return ReplicationChangeSet.Document(elements);
        }
    }
}
