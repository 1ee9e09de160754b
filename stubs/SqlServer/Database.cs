// Stand-in for SQL Server: one in-memory database per (server, name), a DataTable per table, filled from DataSet XML.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Neo.Framework;

namespace Stubs.SqlServer
{
    /// <summary>
    /// An in-memory database. Tables are made from the entity classes: on first use with the schema
    /// the caller supplies (the Neo stand-in passes the entity's), and for rows read by
    /// <see cref="LoadXml"/> as soon as their entity class is loaded. Until then such rows (and rows
    /// of tables with no entity class) are kept in a table of string columns.
    /// </summary>
    public sealed class Database
    {
        private const string InferredKey = "Stubs.SqlServer.Inferred";
        private static readonly Dictionary<string, Database> Instances = new Dictionary<string, Database>();

        /// <summary>The columns the real schema fills with the time of the insert (DEFAULT getdate()) when the insert leaves them NULL.</summary>
        private static readonly Dictionary<string, string> InsertTimeDefaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Message"] = "CreatedDate"
        };

        private readonly Dictionary<DataTable, long> versions = new Dictionary<DataTable, long>();
        private long clock;

        private Database()
        {
        }

        public DataSet Data { get; } = new DataSet("Database");

        /// <summary>Lock held while tables are read or written; procedures run under it.</summary>
        public object SyncRoot { get; } = new object();

        /// <summary>The database's change tracking (off until a procedure enables it).</summary>
        internal ChangeTracking ChangeTracking { get; } = new ChangeTracking();

        /// <summary>Returns the process-wide database of that server and name, making it when first asked for.</summary>
        public static Database Open(string server, string name)
        {
            lock (Instances)
            {
                string key = Key(server, name);
                if (!Instances.TryGetValue(key, out Database database))
                {
                    database = new Database();
                    Instances.Add(key, database);
                }
                return database;
            }
        }

        /// <summary>Forgets the database of that server and name; the next Open makes an empty one.</summary>
        public static void Drop(string server, string name)
        {
            lock (Instances)
            {
                Instances.Remove(Key(server, name));
            }
        }

        /// <summary>
        /// Returns the table of that name, making it from schema when missing or only read from XML so far;
        /// a view's rows are first computed from the base tables (see <see cref="IView"/>).
        /// </summary>
        public DataTable EnsureTable(string name, Func<DataTable> schema)
        {
            lock (SyncRoot)
            {
                DataTable existing = Data.Tables.Contains(name) ? Data.Tables[name] : null;
                if (existing != null && !existing.ExtendedProperties.ContainsKey(InferredKey))
                {
                    Track(existing);
                    ViewRegistry.Refresh(this, existing);
                    return existing;
                }
                DataTable table = schema();
                table.TableName = name;
                if (existing != null)
                {
                    foreach (DataRow row in existing.Rows)
                    {
                        Upsert(table, column => existing.Columns.Contains(column.ColumnName)
                            ? SqlValue.ChangeType(row[column.ColumnName], column.DataType)
                            : DBNull.Value);
                    }
                    Data.Tables.Remove(existing);
                    versions.Remove(existing);
                }
                table.AcceptChanges();
                Data.Tables.Add(table);
                Track(table);
                ViewRegistry.Refresh(this, table);
                return table;
            }
        }

        /// <summary>
        /// Reads a DataSet XML file: each child of the root is a row of the table it is named after,
        /// its child elements (or attributes) the column values. Rows replace rows of the same key.
        /// </summary>
        public void LoadXml(string path)
        {
            XDocument document = XDocument.Load(path);
            lock (SyncRoot)
            {
                foreach (XElement element in document.Root.Elements())
                {
                    if (element.Name.NamespaceName == "http://www.w3.org/2001/XMLSchema")
                    {
                        continue;
                    }
                    var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    {
                        values[attribute.Name.LocalName] = attribute.Value;
                    }
                    foreach (XElement column in element.Elements())
                    {
                        values[column.Name.LocalName] = column.HasElements ? string.Concat(column.Nodes()) : column.Value;
                    }
                    string tableName = element.Name.LocalName;
                    DataTable table = Data.Tables.Contains(tableName) ? Data.Tables[tableName] : null;
                    if (table == null)
                    {
                        table = new DataTable(tableName);
                        table.ExtendedProperties[InferredKey] = true;
                        Data.Tables.Add(table);
                    }
                    if (table.ExtendedProperties.ContainsKey(InferredKey))
                    {
                        foreach (string name in values.Keys.Where(n => !table.Columns.Contains(n)))
                        {
                            table.Columns.Add(name, typeof(string));
                        }
                    }
                    Track(table);
                    Upsert(table, column => values.TryGetValue(column.ColumnName, out string text)
                        ? SqlValue.Parse(text, column.DataType)
                        : DBNull.Value);
                }
                Data.AcceptChanges();
                TypeInferredTables();
            }
        }

        /// <summary>
        /// Runs the stored procedure or named command registered for nameOrSql (see
        /// <see cref="StoredProcedureAttribute"/>). Parameter names are matched without '@' and
        /// case-insensitively; DBNull values arrive as null. A command registered by its start
        /// (Prefix) also gets the whole text as the parameter "CommandText".
        /// </summary>
        public object Execute(string nameOrSql, IReadOnlyDictionary<string, object> parameters)
        {
            ProcedureRegistry.Entry entry = ProcedureRegistry.Find(nameOrSql)
                ?? throw new NotSupportedException("The SQL Server stand-in has no procedure or command for: " + nameOrSql);
            var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    arguments[parameter.Key.TrimStart('@')] = parameter.Value is DBNull ? null : parameter.Value;
                }
            }
            if (entry.IsPrefix)
            {
                arguments["CommandText"] = nameOrSql;
            }
            object result;
            lock (SyncRoot)
            {
                TypeInferredTables();
                result = entry.Procedure.Execute(this, arguments);
            }
            if (result is DataTable table && entry.ResultTable != null && table.TableName != entry.ResultTable)
            {
                table = table.DataSet == null ? table : table.Copy();
                table.TableName = entry.ResultTable;
                result = table;
            }
            return result;
        }

        /// <summary>A number that changes whenever a row of the table changes (used by contexts to refresh).</summary>
        internal long GetVersion(DataTable table)
        {
            lock (SyncRoot)
            {
                Track(table);
                return versions[table];
            }
        }

        private static string Key(string server, string name)
        {
            return ((server ?? string.Empty).Trim() + "/" + (name ?? string.Empty).Trim()).ToUpperInvariant();
        }

        /// <summary>Adds a row made from valueOf, or overwrites the row that has the same primary key.</summary>
        private static void Upsert(DataTable table, Func<DataColumn, object> valueOf)
        {
            DataRow row = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                row[column] = valueOf(column);
            }
            DataRow existing = table.PrimaryKey.Length == 0
                ? null
                : table.Rows.Find(table.PrimaryKey.Select(key => row[key]).ToArray());
            if (existing == null)
            {
                table.Rows.Add(row);
            }
            else
            {
                existing.ItemArray = row.ItemArray;
            }
        }

        /// <summary>Gives the tables read from XML so far the schema of their entity class, when one is loaded.</summary>
        private void TypeInferredTables()
        {
            foreach (DataTable inferred in Data.Tables.Cast<DataTable>().Where(t => t.ExtendedProperties.ContainsKey(InferredKey)).ToList())
            {
                DataTable schema = EntityMap.SchemaFor(inferred.TableName);
                if (schema != null)
                {
                    EnsureTable(inferred.TableName, () => schema);
                }
            }
        }

        private void Track(DataTable table)
        {
            if (versions.ContainsKey(table))
            {
                return;
            }
            versions[table] = ++clock;
            table.RowChanged += (sender, e) => versions[table] = ++clock;
            table.RowDeleted += (sender, e) => versions[table] = ++clock;
            table.TableCleared += (sender, e) => versions[table] = ++clock;
            if (InsertTimeDefaults.TryGetValue(table.TableName, out string insertTime) && table.Columns[insertTime]?.DataType == typeof(DateTime))
            {
                table.RowChanged += (sender, e) =>
                {
                    if (e.Action == DataRowAction.Add && e.Row[insertTime] is DBNull)
                    {
                        e.Row[insertTime] = DateTime.Now;
                    }
                };
            }
            ChangeTracking.Attach(table);
        }
    }
}
