// Stand-in for SQL Server: row helpers shared by the content-source stored procedures (reading tables, copying rows into results).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Neo.Framework;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>Reads the database's tables and builds result sets whose tables carry the entity schemas.</summary>
    internal static class ProcedureRows
    {
        /// <summary>The live rows of a table (a view's computed first); none when the table was never made.</summary>
        public static List<DataRow> Rows(Database db, string table)
        {
            if (ViewRegistry.Find(table) != null)
            {
                db.EnsureTable(table, () => EntityMap.SchemaFor(table));
            }
            return db.Data.Tables.Contains(table)
                ? db.Data.Tables[table].Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList()
                : new List<DataRow>();
        }

        /// <summary>The live rows whose column holds one of the uids.</summary>
        public static List<DataRow> RowsWhere(Database db, string table, string column, IEnumerable<Guid> uids)
        {
            HashSet<Guid> wanted = new HashSet<Guid>(uids.Where(u => u != Guid.Empty));
            return Rows(db, table).Where(r => wanted.Contains(Uid(r, column))).ToList();
        }

        public static object Cell(DataRow row, string column)
        {
            return row != null && row.Table.Columns.Contains(column) ? row[column] : DBNull.Value;
        }

        /// <summary>Whether the row's bool column is true (false when null or missing).</summary>
        public static bool IsSet(DataRow row, string column)
        {
            return SqlValue.ChangeType(Cell(row, column), typeof(bool)) is bool flag && flag;
        }

        /// <summary>The live rows of a table by their key column.</summary>
        public static Dictionary<Guid, DataRow> Index(Database db, string table, string key)
        {
            var index = new Dictionary<Guid, DataRow>();
            foreach (DataRow row in Rows(db, table))
            {
                index[Uid(row, key)] = row;
            }
            return index;
        }

        /// <summary>The row of that key in an index; null for Guid.Empty (a null key joins nothing) or an unknown key.</summary>
        public static DataRow Find(Dictionary<Guid, DataRow> index, Guid key)
        {
            return key != Guid.Empty && index.TryGetValue(key, out DataRow row) ? row : null;
        }

        public static Guid Uid(DataRow row, string column)
        {
            object value = SqlValue.ChangeType(Cell(row, column), typeof(Guid));
            return value is Guid uid ? uid : Guid.Empty;
        }

        public static DateTime? Time(DataRow row, string column)
        {
            object value = SqlValue.ChangeType(Cell(row, column), typeof(DateTime));
            return value is DateTime time ? time : (DateTime?)null;
        }

        /// <summary>A parameter as a uid (Guid or text); Guid.Empty when missing or not a uid.</summary>
        public static Guid UidParameter(IReadOnlyDictionary<string, object> parameters, string name)
        {
            if (!parameters.TryGetValue(name, out object value) || value == null)
            {
                return Guid.Empty;
            }
            if (value is Guid uid)
            {
                return uid;
            }
            return Guid.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out uid) ? uid : Guid.Empty;
        }

        /// <summary>A list parameter of uids separated by ',' or ';'; null when the parameter is null (no filter).</summary>
        public static HashSet<Guid> UidListParameter(IReadOnlyDictionary<string, object> parameters, string name)
        {
            if (!parameters.TryGetValue(name, out object value) || value == null)
            {
                return null;
            }
            var uids = new HashSet<Guid>();
            foreach (string part in Convert.ToString(value, CultureInfo.InvariantCulture).Split(',', ';'))
            {
                if (Guid.TryParse(part.Trim(), out Guid uid))
                {
                    uids.Add(uid);
                }
            }
            return uids;
        }

        /// <summary>
        /// Copies the rows into the result table named after their table (made with the same schema
        /// on first use, in the order of first use); a row already copied is skipped.
        /// </summary>
        public static void Copy(DataSet result, Database db, string table, IEnumerable<DataRow> rows)
        {
            if (!db.Data.Tables.Contains(table))
            {
                return;
            }
            DataTable target;
            if (result.Tables.Contains(table))
            {
                target = result.Tables[table];
            }
            else
            {
                target = db.Data.Tables[table].Clone();
                result.Tables.Add(target);
            }
            foreach (DataRow row in rows.Where(r => r != null))
            {
                if (target.PrimaryKey.Length == 1 && target.Rows.Find(row[target.PrimaryKey[0].ColumnName]) != null)
                {
                    continue;
                }
                target.ImportRow(row);
            }
        }

        /// <summary>Copies the rows of table whose key column holds one of the uids.</summary>
        public static void CopyWhere(DataSet result, Database db, string table, string column, IEnumerable<Guid> uids)
        {
            Copy(result, db, table, RowsWhere(db, table, column, uids));
        }
    }
}
