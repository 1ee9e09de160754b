// Stand-in for SQL Server: procedure Replication_GetRows (SELECT * FROM @TableName WHERE @ColumnName = @Value, as a change set).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>The rows of @TableName whose column @ColumnName equals @Value, as a change set; null when none.</summary>
    [StoredProcedure("Replication_GetRows")]
    internal sealed class Replication_GetRows : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            DataTable table = ReplicationChangeSet.Table(db, ReplicationChangeSet.Text(parameters, "TableName"));
            string column = ReplicationChangeSet.Text(parameters, "ColumnName");
            if (!table.Columns.Contains(column))
            {
                throw new InvalidOperationException("Invalid column name '" + column + "'.");
            }
            parameters.TryGetValue("Value", out object value);
            object wanted = SqlValue.ChangeType(value, table.Columns[column].DataType);
            return ReplicationChangeSet.Document(ProcedureRows.Rows(db, table.TableName)
                .Where(r => !(wanted is DBNull) && Equals(r[column], wanted))
                .Select(ReplicationChangeSet.RowElement));
        }
    }
}
