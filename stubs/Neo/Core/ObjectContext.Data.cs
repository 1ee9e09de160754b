// Stand-in for the Neo ORM: ObjectContext internals: its tables, reading from and writing to the in-memory database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Neo.Database;
using Stubs.SqlServer;
using EntityMap = Neo.Framework.EntityMap;
using SqlDatabase = Stubs.SqlServer.Database;

namespace Neo.Core
{
    public partial class ObjectContext
    {
        private readonly Dictionary<string, EntityMap> tableMaps = new Dictionary<string, EntityMap>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Type, Dictionary<DataRow, EntityObject>> identity = new Dictionary<Type, Dictionary<DataRow, EntityObject>>();
        private readonly Dictionary<string, long> synced = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The first cell of a procedure's table result (null when it has no rows), or the result itself.</summary>
        internal static object Scalar(object result)
        {
            if (result is DataSet set)
            {
                result = set.Tables.Count == 0 ? null : set.Tables[0];
            }
            if (result is DataTable table)
            {
                return table.Rows.Count == 0 || table.Columns.Count == 0 ? null : table.Rows[0][0];
            }
            return result;
        }

        /// <summary>"@name", value, "@name", value ... as parameters (a NeoDate as its date or null).</summary>
        internal static IEnumerable<KeyValuePair<string, object>> Pairs(object[] nameValuePairs)
        {
            nameValuePairs = nameValuePairs ?? new object[0];
            if (nameValuePairs.Length % 2 != 0)
            {
                throw new ArgumentException("Stored procedure parameters must be name/value pairs.");
            }
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                object value = nameValuePairs[i + 1] is NeoDate date ? Values.Normalize(date) : nameValuePairs[i + 1];
                yield return new KeyValuePair<string, object>((string)nameValuePairs[i], value);
            }
        }

        /// <summary>Finds by primary key: in this context, else (unless local) in the database.</summary>
        internal EntityObject FindByKey(EntityMap map, object key, bool local)
        {
            DataTable table = local ? LocalTable(map) : Load(map);
            DataColumn column = table.Columns[map.PrimaryKeyColumn];
            if (column == null || key == null || key is DBNull)
            {
                return null;
            }
            object value;
            try
            {
                value = SqlValue.ChangeType(key, column.DataType);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return null;
            }
            DataRow row = table.PrimaryKey.Length == 1
                ? table.Rows.Find(value)
                : table.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && Equals(r[column], value));
            return row == null || row.RowState == DataRowState.Deleted ? null : Wrap(map, row);
        }

        /// <summary>The objects of map's table that match qualifier, in table order.</summary>
        internal List<EntityObject> Select(EntityMap map, Qualifier qualifier, bool local)
        {
            DataTable table = local ? LocalTable(map) : Load(map);
            return table.Rows.Cast<DataRow>()
                .Where(row => row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                .ToList()
                .Select(row => Wrap(map, row))
                .Where(entity => qualifier == null || qualifier.Matches(entity))
                .ToList();
        }

        /// <summary>Removes the unchanged objects of type from this context; the next fetch reads them again.</summary>
        internal void Unload(Type type)
        {
            EntityMap map = EntityMap.For(type);
            synced.Remove(map.TableName);
            if (!DataSet.Tables.Contains(map.TableName))
            {
                return;
            }
            DataTable table = DataSet.Tables[map.TableName];
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Unchanged).ToList())
            {
                foreach (Dictionary<DataRow, EntityObject> objects in identity.Values)
                {
                    objects.Remove(row);
                }
                table.Rows.Remove(row);
            }
        }

        private static EntityMap MapOf(IFetchSpecification fetchSpecification)
        {
            return (EntityMap)fetchSpecification.EntityMap;
        }

        private static IEntityObjectList ToList(EntityMap map, IEnumerable<EntityObject> objects)
        {
            var list = (IEntityObjectList)Activator.CreateInstance(typeof(EntityObjectList<>).MakeGenericType(map.ObjectType));
            foreach (EntityObject entity in objects)
            {
                list.Add(entity);
            }
            return list;
        }

        private List<EntityObject> Fetch(IFetchSpecification fetchSpecification, EntityMap map, bool local)
        {
            List<EntityObject> objects = PropertyComparer.Sort(
                Select(map ?? MapOf(fetchSpecification), fetchSpecification.Qualifier, local),
                fetchSpecification.SortOrderings);
            return fetchSpecification.FetchLimit > 0 ? objects.Take(fetchSpecification.FetchLimit).ToList() : objects;
        }

        private EntityObject Create(EntityMap map, Guid primaryKey)
        {
            DataTable table = LocalTable(map);
            DataRow row = table.NewRow();
            DataColumn key = table.Columns[map.PrimaryKeyColumn];
            if (key != null)
            {
                row[key] = SqlValue.ChangeType(primaryKey, key.DataType);
            }
            table.Rows.Add(row);
            return Wrap(map, row);
        }

        private EntityObject Wrap(EntityMap map, DataRow row)
        {
            if (!identity.TryGetValue(map.ObjectType, out Dictionary<DataRow, EntityObject> objects))
            {
                identity.Add(map.ObjectType, objects = new Dictionary<DataRow, EntityObject>());
            }
            if (!objects.TryGetValue(row, out EntityObject entity))
            {
                objects.Add(row, entity = map.Create(row, this));
            }
            return entity;
        }

        private DataTable LocalTable(EntityMap map)
        {
            if (DataSet.Tables.Contains(map.TableName))
            {
                return DataSet.Tables[map.TableName];
            }
            DataTable table = map.CreateTable();
            DataSet.Tables.Add(table);
            tableMaps[map.TableName] = map;
            return table;
        }

        /// <summary>The context's table of map, first brought up to date with the database's rows.</summary>
        private DataTable Load(EntityMap map)
        {
            DataTable table = LocalTable(map);
            if (DbDataStore == null)
            {
                return table;
            }
            // The database here is the Stubs.SqlServer object, not a server. Its DataTable for
            // this table name is copied into the context's table under that object's SyncRoot
            // lock, whereas the Neo library reads rows through its data store. The copy is redone
            // only when GetVersion differs from the version recorded in synced for this table.
            // Rows that this context added, changed or deleted are kept as they are, because only
            // Unchanged rows are cleared or refreshed.
            SqlDatabase db = DbDataStore.Db;
            lock (db.SyncRoot)
            {
                DataTable stored = db.EnsureTable(map.TableName, map.CreateTable);
                long version = db.GetVersion(stored);
                if (!synced.TryGetValue(map.TableName, out long seen) || seen != version)
                {
                    if (table.PrimaryKey.Length == 0 || map.IsView)
                    {
                        foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Unchanged).ToList())
                        {
                            table.Rows.Remove(row);
                        }
                    }
                    Merge(table, stored);
                    synced[map.TableName] = version;
                }
            }
            return table;
        }

        /// <summary>
        /// Copies source rows into target: new keys are added, unchanged rows refreshed, rows changed
        /// or deleted in this context left alone. Returns target's rows in source order.
        /// </summary>
        private static List<DataRow> Merge(DataTable target, DataTable source)
        {
            DataColumn key = target.PrimaryKey.Length == 1 ? target.PrimaryKey[0] : null;
            var columns = target.Columns.Cast<DataColumn>()
                .Where(c => c != key && source.Columns.Contains(c.ColumnName))
                .Select(c => new { To = c, From = source.Columns[c.ColumnName] })
                .ToList();
            var deleted = new HashSet<object>(key == null ? Enumerable.Empty<object>() : target.Rows.Cast<DataRow>()
                .Where(r => r.RowState == DataRowState.Deleted)
                .Select(r => r[key, DataRowVersion.Original]));
            var rows = new List<DataRow>();
            foreach (DataRow incoming in source.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList())
            {
                DataRow row = null;
                object keyValue = null;
                if (key != null)
                {
                    keyValue = source.Columns.Contains(key.ColumnName) ? incoming[key.ColumnName] : DBNull.Value;
                    if (keyValue is DBNull && key.DataType != typeof(Guid))
                    {
                        continue;
                    }
                    keyValue = keyValue is DBNull ? Guid.NewGuid() : SqlValue.ChangeType(keyValue, key.DataType);
                    if (deleted.Contains(keyValue))
                    {
                        continue;
                    }
                    row = target.Rows.Find(keyValue);
                }
                if (row == null || row.RowState == DataRowState.Unchanged)
                {
                    bool added = row == null;
                    row = row ?? target.NewRow();
                    foreach (var column in columns)
                    {
                        object value = SqlValue.ChangeType(incoming[column.From], column.To.DataType);
                        if (added || !Equals(row[column.To], value))
                        {
                            row[column.To] = value;
                        }
                    }
                    if (added)
                    {
                        if (key != null)
                        {
                            row[key] = keyValue;
                        }
                        target.Rows.Add(row);
                    }
                    row.AcceptChanges();
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Loads a stored procedure's result into the context: a DataTable (or each table of a
        /// DataSet) is rows of the entity named by the table's name; an unnamed table is rows of
        /// preferred. Returns preferred's objects when given, else the first table's.
        /// </summary>
        internal IEntityObjectList RunProcedure(string storedProcedure, object[] nameValuePairs, EntityMap preferred)
        {
            object result = RequireStore().Execute(storedProcedure, Pairs(nameValuePairs));
            List<DataTable> tables = result is DataSet set ? set.Tables.Cast<DataTable>().ToList()
                : result is DataTable single ? new List<DataTable> { single }
                : new List<DataTable>();
            IEntityObjectList first = null;
            IEntityObjectList wanted = null;
            foreach (DataTable table in tables)
            {
                bool unnamed = Regex.IsMatch(table.TableName ?? string.Empty, @"^(Table\d*)?$");
                EntityMap map = unnamed && preferred != null ? preferred : EntityMap.ForName(table.TableName);
                if (preferred != null && string.Equals(map.TableName, preferred.TableName, StringComparison.OrdinalIgnoreCase))
                {
                    map = preferred;
                }
                IEntityObjectList list = ToList(map, Merge(LocalTable(map), table).Select(row => Wrap(map, row)));
                first = first ?? list;
                if (map == preferred && wanted == null)
                {
                    wanted = list;
                }
            }
            return preferred == null ? first : wanted ?? ToList(preferred, Enumerable.Empty<EntityObject>());
        }

        private DbDataStore RequireStore()
        {
            return DbDataStore ?? throw new InvalidOperationException("This ObjectContext has no data store, so it cannot run SQL or stored procedures.");
        }

        /// <summary>Deletes, then inserts, then updates (changed columns only) in the database; all or nothing.</summary>
        private void WriteChanges()
        {
            // Saving writes into the DataTables of the Stubs.SqlServer object rather than sending
            // commands through a data store as the Neo library does. All deletes go first, then
            // all inserts, then all updates, each pass running over every table that has a map.
            // Every stored table touched is accepted together at the end. If any Write throws, all
            // of them are rolled back with RejectChanges, so the stored tables never keep part of
            // a save.
            SqlDatabase db = DbDataStore.Db;
            lock (db.SyncRoot)
            {
                var touched = new List<DataTable>();
                try
                {
                    foreach (DataRowState state in new[] { DataRowState.Deleted, DataRowState.Added, DataRowState.Modified })
                    {
                        foreach (DataTable table in DataSet.Tables)
                        {
                            DataRow[] rows = table.Rows.Cast<DataRow>().Where(r => r.RowState == state).ToArray();
                            if (rows.Length == 0 || !tableMaps.TryGetValue(table.TableName, out EntityMap map))
                            {
                                continue;
                            }
                            DataTable stored = db.EnsureTable(map.TableName, map.CreateTable);
                            if (!touched.Contains(stored))
                            {
                                touched.Add(stored);
                            }
                            foreach (DataRow row in rows)
                            {
                                Write(row, stored, map.PrimaryKeyColumn);
                            }
                        }
                    }
                    touched.ForEach(t => t.AcceptChanges());
                }
                catch
                {
                    touched.ForEach(t => t.RejectChanges());
                    throw;
                }
            }
        }

        private static void Write(DataRow row, DataTable stored, string keyColumn)
        {
            DataTable table = row.Table;
            DataRow target = null;
            if (table.Columns.Contains(keyColumn) && stored.Columns.Contains(keyColumn) && row.RowState != DataRowState.Added)
            {
                object key = row[keyColumn, DataRowVersion.Original];
                target = stored.PrimaryKey.Length == 1
                    ? stored.Rows.Find(SqlValue.ChangeType(key, stored.PrimaryKey[0].DataType))
                    : stored.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && Values.Compare(Values.Normalize(r[keyColumn]) ?? string.Empty, key) == 0);
            }
            switch (row.RowState)
            {
                case DataRowState.Deleted:
                    target?.Delete();
                    break;
                case DataRowState.Added:
                    target = stored.NewRow();
                    foreach (DataColumn column in table.Columns.Cast<DataColumn>().Where(c => stored.Columns.Contains(c.ColumnName)))
                    {
                        target[column.ColumnName] = SqlValue.ChangeType(row[column], stored.Columns[column.ColumnName].DataType);
                    }
                    stored.Rows.Add(target);
                    break;
                case DataRowState.Modified:
                    if (target == null)
                    {
                        break;
                    }
                    foreach (DataColumn column in table.Columns.Cast<DataColumn>().Where(c => stored.Columns.Contains(c.ColumnName)))
                    {
                        if (!Equals(row[column, DataRowVersion.Original], row[column, DataRowVersion.Current]))
                        {
                            target[column.ColumnName] = SqlValue.ChangeType(row[column], stored.Columns[column.ColumnName].DataType);
                        }
                    }
                    break;
            }
        }
    }
}
