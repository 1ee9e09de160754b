// Stand-in for SQL Server: procedure Replication_ApplyDeleteOrMerge (a master's delete or merge of a record, applied to a cache database).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Applies, with the change context @Context, a delete or merge item to the record @ObjectUid of
    /// @TableName: for a merge (@MasterObjectUid given) every column named like the table's primary
    /// key in the other tables that holds @ObjectUid is set to @MasterObjectUid; then the record is
    /// deleted. Returns the rows changed.
    /// </summary>
    [StoredProcedure("Replication_ApplyDeleteOrMerge")]
    internal sealed class Replication_ApplyDeleteOrMerge : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            DataTable table = ReplicationChangeSet.Table(db, ReplicationChangeSet.Text(parameters, "TableName"));
            Guid objectUid = ProcedureRows.UidParameter(parameters, "ObjectUid");
            Guid masterUid = ProcedureRows.UidParameter(parameters, "MasterObjectUid");
            string keyColumn = table.PrimaryKey.Length == 1 ? table.PrimaryKey[0].ColumnName : null;
            int count = 0;
            string previous = db.ChangeTracking.Context;
            db.ChangeTracking.Context = ReplicationChangeSet.Text(parameters, "Context");
            try
            {
                if (masterUid != Guid.Empty && keyColumn != null)
                {
                    foreach (DataTable other in db.Data.Tables.Cast<DataTable>().Where(t => t != table && ViewRegistry.Find(t.TableName) == null && t.Columns.Contains(keyColumn) && t.Columns[keyColumn].DataType == typeof(Guid)).ToList())
                    {
                        foreach (DataRow row in ProcedureRows.Rows(db, other.TableName).Where(r => ProcedureRows.Uid(r, keyColumn) == objectUid))
                        {
                            row[keyColumn] = masterUid;
                            count++;
                        }
                        other.AcceptChanges();
                    }
                }
                DataRow record = ReplicationChangeSet.Find(table, objectUid.ToString());
                if (record != null)
                {
                    record.Delete();
                    count++;
                }
                table.AcceptChanges();
            }
            finally
            {
                db.ChangeTracking.Context = previous;
            }
            return count;
        }
    }
}
