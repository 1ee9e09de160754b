// Stand-in for SQL Server: change tracking (ALTER DATABASE/TABLE ... CHANGE_TRACKING, CHANGETABLE(CHANGES ...), WITH CHANGE_TRACKING_CONTEXT).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer
{
    /// <summary>
    /// The change tracking of one database. Once it is enabled, each insert, update and delete of a
    /// tracked table takes the next version number of the database; for each row the last change is
    /// kept (its version, its operation and the change context set while it was made), as
    /// CHANGETABLE(CHANGES ...) reports it.
    /// </summary>
    internal sealed class ChangeTracking
    {
        private readonly Dictionary<string, Dictionary<object, TrackedChange>> changes = new Dictionary<string, Dictionary<object, TrackedChange>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<DataTable> attached = new HashSet<DataTable>();

        public bool Enabled { get; private set; }

        public int RetentionDays { get; private set; }

        /// <summary>CHANGE_TRACKING_CURRENT_VERSION(): the version of the last tracked change, 0 before any.</summary>
        public long CurrentVersion { get; private set; }

        /// <summary>The change context of the statements running now (WITH CHANGE_TRACKING_CONTEXT); null for none.</summary>
        public string Context { get; set; }

        /// <summary>Turns change tracking on for the database and for each of the tables.</summary>
        public void Enable(int retentionDays, IEnumerable<string> trackedTables)
        {
            Enabled = true;
            RetentionDays = retentionDays;
            foreach (string table in trackedTables)
            {
                tables.Add(table);
            }
        }

        public bool IsTracked(string table)
        {
            return Enabled && tables.Contains(table);
        }

        /// <summary>
        /// The last change of each row of the table with fromVersion &lt; version &lt;= toVersion, in
        /// version order, leaving out the changes made with the context excludedContext.
        /// </summary>
        public List<TrackedChange> GetChanges(string table, long fromVersion, long toVersion, string excludedContext)
        {
            if (!changes.TryGetValue(table, out Dictionary<object, TrackedChange> byKey))
            {
                return new List<TrackedChange>();
            }
            return byKey.Values
                .Where(c => c.Version > fromVersion && c.Version <= toVersion
                    && !(excludedContext != null && string.Equals(c.Context, excludedContext, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(c => c.Version)
                .ToList();
        }

        /// <summary>Records the changes of the table's rows from now on (once per table object).</summary>
        internal void Attach(DataTable table)
        {
            if (!attached.Add(table))
            {
                return;
            }
            table.RowChanged += (sender, e) =>
            {
                if (e.Action == DataRowAction.Add)
                {
                    Record(table, e.Row, 'I');
                }
                else if (e.Action == DataRowAction.Change)
                {
                    Record(table, e.Row, 'U');
                }
            };
            table.RowDeleting += (sender, e) => Record(table, e.Row, 'D');
        }

        private void Record(DataTable table, DataRow row, char operation)
        {
            if (!IsTracked(table.TableName) || table.PrimaryKey.Length != 1)
            {
                return;
            }
            object key = row[table.PrimaryKey[0]];
            if (key == null || key is DBNull)
            {
                return;
            }
            if (!changes.TryGetValue(table.TableName, out Dictionary<object, TrackedChange> byKey))
            {
                changes.Add(table.TableName, byKey = new Dictionary<object, TrackedChange>());
            }
            // A row inserted and then updated is still an insert for anyone who has not seen it.
            if (operation == 'U' && byKey.TryGetValue(key, out TrackedChange previous) && previous.Operation == 'I')
            {
                operation = 'I';
            }
            byKey[key] = new TrackedChange(key, ++CurrentVersion, operation, Context);
        }
    }

    /// <summary>One row's last change: SYS_CHANGE_VERSION, SYS_CHANGE_OPERATION (I, U, D) and SYS_CHANGE_CONTEXT.</summary>
    internal sealed class TrackedChange
    {
        public TrackedChange(object key, long version, char operation, string context)
        {
            Key = key;
            Version = version;
            Operation = operation;
            Context = context;
        }

        public object Key { get; }

        public long Version { get; }

        public char Operation { get; }

        public string Context { get; }
    }
}
