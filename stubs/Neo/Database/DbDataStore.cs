// Stand-in for the Neo ORM: the data store of a context (the in-memory SQL Server database) and SQL commands.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Neo.Core;
using SqlDatabase = Stubs.SqlServer.Database;

namespace Neo.Database
{
    /// <summary>A context's database: Stubs.SqlServer.Database.Open(server, database).</summary>
    public class DbDataStore
    {
        public DbDataStore(string databaseServer, string database)
        {
            DatabaseServer = databaseServer;
            Database = database;
            Db = SqlDatabase.Open(databaseServer, database);
        }

        public string DatabaseServer { get; }

        public string Database { get; }

        internal SqlDatabase Db { get; }

        /// <summary>Runs the command's procedure or SQL; a table result gives its first cell.</summary>
        public object ExecuteScalar(DbObjectContextCommand command)
        {
            return ObjectContext.Scalar(Execute(command.CommandText, command.Parameters));
        }

        /// <summary>
        /// Counts the objects fetchSpecification finds per value of pivotColumn (a path; a related
        /// entity counts by its Name), one attribute per name in columns, as DataSet XML:
        /// &lt;NewDataSet&gt;&lt;Table Name1="2" Name2="0" /&gt;&lt;/NewDataSet&gt;.
        /// </summary>
        public string FetchPivotDataSet(FetchSpecification fetchSpecification, string pivotColumn, string[] columns)
        {
            var counts = new DataTable("Table");
            foreach (string name in columns.Where(n => n != null && !string.IsNullOrEmpty(n)))
            {
                if (!counts.Columns.Contains(name))
                {
                    counts.Columns.Add(name, typeof(int)).ColumnMapping = MappingType.Attribute;
                }
            }
            DataRow row = counts.NewRow();
            foreach (DataColumn column in counts.Columns)
            {
                row[column] = 0;
            }
            using (var context = new ObjectContext(this))
            {
                foreach (EntityObject entity in context.GetObjects(fetchSpecification))
                {
                    foreach (object value in Values.ResolvePath(entity, pivotColumn))
                    {
                        string name = Convert.ToString(value is EntityObject related ? related.GetProperty("Name") : value, CultureInfo.InvariantCulture);
                        if (!string.IsNullOrEmpty(name) && counts.Columns.Contains(name))
                        {
                            row[name] = (int)row[name] + 1;
                        }
                    }
                }
            }
            counts.Rows.Add(row);
            var set = new DataSet("NewDataSet");
            set.Tables.Add(counts);
            return set.GetXml();
        }

        internal object Execute(string nameOrSql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                arguments[parameter.Key.TrimStart('@')] = parameter.Value;
            }
            return Db.Execute(nameOrSql, arguments);
        }
    }

    /// <summary>A stored procedure name or SQL text with parameters, run by ExecuteScalar.</summary>
    public class DbObjectContextCommand
    {
        public DbObjectContextCommand(string commandText)
        {
            CommandText = commandText;
        }

        /// <summary>Seconds; nothing in memory takes that long.</summary>
        public int Timeout { get; set; } = 30;

        internal string CommandText { get; }

        internal List<KeyValuePair<string, object>> Parameters { get; } = new List<KeyValuePair<string, object>>();

        public void AddParameter(string name, object value)
        {
            Parameters.Add(new KeyValuePair<string, object>(name, value));
        }
    }
}
