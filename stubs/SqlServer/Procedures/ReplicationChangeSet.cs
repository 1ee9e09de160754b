// Stand-in for SQL Server: helpers of the replication procedures (rows as DataSet XML, writing rows with a change context).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Neo.Framework;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// A change set is the DataSet XML that replication sends between databases:
    /// &lt;PrmDataSet&gt;, one element per inserted or updated row named after its table (a child
    /// element per non-null column), and one &lt;ReplicationDelete TableName=".." Key=".."/&gt; per
    /// deleted row.
    /// </summary>
    internal static class ReplicationChangeSet
    {
        public const string Root = "PrmDataSet";
        public const string DeleteElement = "ReplicationDelete";

        /// <summary>The table, made from its entity class when it has no row yet.</summary>
        public static DataTable Table(Database db, string name)
        {
            if (db.Data.Tables.Contains(name))
            {
                return db.Data.Tables[name];
            }
            DataTable schema = EntityMap.SchemaFor(name)
                ?? throw new InvalidOperationException("Invalid object name '" + name + "'.");
            return db.EnsureTable(name, () => schema);
        }

        public static string Text(IReadOnlyDictionary<string, object> parameters, string name)
        {
            return parameters.TryGetValue(name, out object value) && value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : null;
        }

        public static long Number(IReadOnlyDictionary<string, object> parameters, string name, long whenMissing)
        {
            return parameters.TryGetValue(name, out object value) && value != null
                ? Convert.ToInt64(value, CultureInfo.InvariantCulture)
                : whenMissing;
        }

        /// <summary>The row as an element named after its table; null columns are left out.</summary>
        public static XElement RowElement(DataRow row)
        {
            var element = new XElement(row.Table.TableName);
            foreach (DataColumn column in row.Table.Columns)
            {
                object value = row[column];
                if (!(value is DBNull))
                {
                    element.Add(new XElement(column.ColumnName, Format(value)));
                }
            }
            return element;
        }

        public static XElement DeleteRow(string table, object key)
        {
            return new XElement(DeleteElement, new XAttribute("TableName", table), new XAttribute("Key", Format(key)));
        }

        /// <summary>The elements as a change set, or null when there are none (as a SELECT ... FOR XML of no row).</summary>
        public static string Document(IEnumerable<XElement> elements)
        {
            List<XElement> list = elements.ToList();
            return list.Count == 0 ? null : new XElement(Root, list).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Writes a change set: each row element replaces the row of the same key (or is added),
        /// each delete removes its row. The writes are made with the given change context, so change
        /// tracking can tell them from the database's own changes. Returns the rows written.
        /// </summary>
        public static int Apply(Database db, string changeSet, string context)
        {
            if (string.IsNullOrEmpty(changeSet))
            {
                return 0;
            }
            XElement root = XElement.Parse(changeSet);
            var touched = new HashSet<DataTable>();
            int count = 0;
            string previous = db.ChangeTracking.Context;
            db.ChangeTracking.Context = context;
            try
            {
                foreach (XElement element in root.Elements())
                {
                    if (element.Name.LocalName == DeleteElement)
                    {
                        DataTable table = Table(db, (string)element.Attribute("TableName"));
                        DataRow row = Find(table, (string)element.Attribute("Key"));
                        if (row != null)
                        {
                            row.Delete();
                            touched.Add(table);
                            count++;
                        }
                        continue;
                    }
                    DataTable target = Table(db, element.Name.LocalName);
                    Upsert(target, element);
                    touched.Add(target);
                    count++;
                }
                foreach (DataTable table in touched)
                {
                    table.AcceptChanges();
                }
            }
            catch
            {
                foreach (DataTable table in touched)
                {
                    table.RejectChanges();
                }
                throw;
            }
            finally
            {
                db.ChangeTracking.Context = previous;
            }
            return count;
        }

        /// <summary>The row whose primary key has that value (as text), or null.</summary>
        public static DataRow Find(DataTable table, string key)
        {
            if (table.PrimaryKey.Length != 1 || key == null)
            {
                return null;
            }
            object value = SqlValue.Parse(key, table.PrimaryKey[0].DataType);
            DataRow row = value is DBNull ? null : table.Rows.Find(value);
            return row == null || row.RowState == DataRowState.Deleted ? null : row;
        }

        /// <summary>Replaces (or adds) the row of the element's key with the element's values; columns it lacks become null.</summary>
        public static void Upsert(DataTable table, XElement element)
        {
            var values = element.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value, StringComparer.OrdinalIgnoreCase);
            DataRow row = table.PrimaryKey.Length == 1 && values.TryGetValue(table.PrimaryKey[0].ColumnName, out string key)
                ? Find(table, key)
                : null;
            bool added = row == null;
            row = row ?? table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                object value = values.TryGetValue(column.ColumnName, out string text) ? SqlValue.Parse(text, column.DataType) : DBNull.Value;
                if (added || !Equals(row[column], value))
                {
                    row[column] = value;
                }
            }
            if (added)
            {
                table.Rows.Add(row);
            }
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case DateTime time:
                    return time.ToString("o", CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "true" : "false";
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
