// Stand-in for the Neo ORM: ObjectContext, the unit of work holding entity rows in its own DataSet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Neo.Database;
using EntityMap = Neo.Framework.EntityMap;

namespace Neo.Core
{
    public enum GetObjectsRules
    {
        NoRefresh,
        MergeWithPDB,
        All
    }

    /// <summary>
    /// Keeps a DataTable per entity type and one entity object per row and type. With a
    /// <see cref="DbDataStore"/> it reads the database's rows of a table into its own table when
    /// they changed (rows changed here keep their changes) and writes its changes back on
    /// SaveChanges; without one it works purely in memory. Stored procedure results become rows
    /// of the context too.
    /// </summary>
    public partial class ObjectContext : IDisposable
    {
        public ObjectContext()
            : this(null)
        {
        }

        public ObjectContext(DbDataStore dataStore)
        {
            DbDataStore = dataStore;
        }

        [Flags]
        public enum LoadRules
        {
            Live = 1,
            PrimaryKey = 2,
            IgnoreErrors = 4,
            OnlyCacheOrDataStore = 8,
            Context = 16,
            Table = 32,
            IncludeOptional = 64
        }

        public DbDataStore DbDataStore { get; }

        public DataSet DataSet { get; private set; } = new DataSet("ObjectContext");

        public Hashtable ExtendedProperties { get; } = new Hashtable();

        public bool HasChanges => DataSet.HasChanges();

        public bool IsDisposed { get; private set; }

        public T CreateObject<T>() where T : EntityObject
        {
            return (T)Create(EntityMap.For(typeof(T)), Guid.NewGuid());
        }

        public IEntityObject CreateObject(Type type, Guid primaryKey)
        {
            return Create(EntityMap.For(type), primaryKey);
        }

        public T GetObject<T>(Guid primaryKey) where T : EntityObject
        {
            return (T)FindByKey(EntityMap.For(typeof(T)), primaryKey, false);
        }

        public T GetObject<T>(FetchSpecification fetchSpecification) where T : EntityObject
        {
            return GetObjects<T>(fetchSpecification).FirstOrDefault();
        }

        /// <summary>The first T of the stored procedure's result (all its rows join the context).</summary>
        public T GetObject<T>(string storedProcedure, params object[] nameValuePairs) where T : EntityObject
        {
            return FetchObjectGraph<T>(storedProcedure, nameValuePairs);
        }

        public object GetObject(FetchSpecification fetchSpecification, GetObjectsRules rules)
        {
            return Fetch(fetchSpecification, null, false).FirstOrDefault();
        }

        public IEntityObjectList<T> GetObjects<T>(FetchSpecification fetchSpecification) where T : EntityObject
        {
            return new EntityObjectList<T>(Fetch(fetchSpecification, EntityMap.For(typeof(T)), false).Cast<T>());
        }

        public IEntityObjectList GetObjects(FetchSpecification fetchSpecification)
        {
            return ToList(MapOf(fetchSpecification), Fetch(fetchSpecification, null, false));
        }

        /// <summary>
        /// As GetObjects(fetchSpecification); with GetObjectsRules.MergeWithPDB only the rows the
        /// database finds join this context (merged with the objects it holds), as a fetch from
        /// SQL Server loads just its result.
        /// </summary>
        public IEntityObjectList GetObjects(FetchSpecification fetchSpecification, bool refresh, GetObjectsRules rules, int timeout = -1)
        {
            if (rules != GetObjectsRules.MergeWithPDB || DbDataStore == null)
            {
                return GetObjects(fetchSpecification);
            }
            EntityMap map = MapOf(fetchSpecification);
            DataTable found = map.CreateTable();
            using (var reader = new ObjectContext(DbDataStore))
            {
                foreach (EntityObject entity in reader.Fetch(fetchSpecification, null, false))
                {
                    found.ImportRow(entity.Row);
                }
            }
            return ToList(map, Merge(LocalTable(map), found).Select(row => Wrap(map, row)));
        }

        /// <summary>The first result table of the stored procedure, as entities.</summary>
        public IEntityObjectList GetObjects(string storedProcedure, params object[] nameValuePairs)
        {
            return RunProcedure(storedProcedure, nameValuePairs, null);
        }

        public T GetLocalObject<T>(Guid primaryKey) where T : EntityObject
        {
            return (T)FindByKey(EntityMap.For(typeof(T)), primaryKey, true);
        }

        public T GetLocalObject<T>(FetchSpecification fetchSpecification) where T : EntityObject
        {
            return GetLocalObjects<T>(fetchSpecification).FirstOrDefault();
        }

        public object GetLocalObject(Type type, Guid primaryKey)
        {
            return FindByKey(EntityMap.For(type), primaryKey, true);
        }

        public object GetLocalObject(FetchSpecification fetchSpecification)
        {
            return Fetch(fetchSpecification, null, true).FirstOrDefault();
        }

        /// <summary>Only the objects already in this context, none read from the database.</summary>
        public IEntityObjectList<T> GetLocalObjects<T>(FetchSpecification fetchSpecification) where T : EntityObject
        {
            return new EntityObjectList<T>(Fetch(fetchSpecification, EntityMap.For(typeof(T)), true).Cast<T>());
        }

        /// <summary>The object with that key, or null. LoadRules.Context alone looks only in this context.</summary>
        public T GetObjectFromTable<T>(Guid primaryKey, LoadRules loadRules = LoadRules.PrimaryKey) where T : EntityObject
        {
            return (T)FindByKey(EntityMap.For(typeof(T)), primaryKey, loadRules == LoadRules.Context);
        }

        public T GetObjectFromTable<T>(object[] primaryKeyValues) where T : EntityObject
        {
            return (T)FindByKey(EntityMap.For(typeof(T)), primaryKeyValues[0], false);
        }

        public IEntityObject GetObjectFromTable(string tableName, Guid primaryKey)
        {
            return FindByKey(EntityMap.ForName(tableName), primaryKey, false);
        }

        public IEntityObject GetObjectFromTable(string tableName, object[] primaryKeyValues)
        {
            return FindByKey(EntityMap.ForName(tableName), primaryKeyValues[0], false);
        }

        public IEntityObject GetObjectFromTable(string tableName, Guid primaryKey, string[] spans, LoadRules loadRules)
        {
            return FindByKey(EntityMap.ForName(tableName), primaryKey, loadRules == LoadRules.Context);
        }

        /// <summary>Drops this context's unsaved changes to the object and reads it again; null when it is gone.</summary>
        public IEntityObject ReloadObjectFromTable(string tableName, object[] primaryKeyValues)
        {
            EntityMap map = EntityMap.ForName(tableName);
            if (FindByKey(map, primaryKeyValues[0], true) is EntityObject local && local.Row.RowState != DataRowState.Added)
            {
                local.Row.RejectChanges();
            }
            return FindByKey(map, primaryKeyValues[0], false);
        }

        public T FetchObjectGraph<T>(string storedProcedure, params object[] nameValuePairs) where T : EntityObject
        {
            return RunProcedure(storedProcedure, nameValuePairs, EntityMap.For(typeof(T))).Cast<T>().FirstOrDefault();
        }

        /// <summary>Runs a stored procedure; every result table becomes rows of this context. Returns the first table's objects.</summary>
        public IEntityObjectList FetchEntityList(string storedProcedure, params object[] nameValuePairs)
        {
            return RunProcedure(storedProcedure, nameValuePairs, null);
        }

        public IEntityObjectList FetchEntityList(string storedProcedure, bool loadIntoContext, params object[] nameValuePairs)
        {
            return RunProcedure(storedProcedure, nameValuePairs, null);
        }

        public int CountObjects(FetchSpecification fetchSpecification)
        {
            return Fetch(fetchSpecification, null, false).Count;
        }

        /// <summary>Makes the next fetch of that type read the database's rows again.</summary>
        public void UnMarkAsLoaded(Type type)
        {
            synced.Remove(EntityMap.For(type).TableName);
        }

        public object ExecuteScalar(DbObjectContextCommand command)
        {
            return RequireStore().ExecuteScalar(command);
        }

        public object ExecuteScalar(string sql, List<IDataParameter> parameters)
        {
            return Scalar(RequireStore().Execute(sql, (parameters ?? new List<IDataParameter>()).Select(p => new KeyValuePair<string, object>(p.ParameterName, p.Value))));
        }

        public void SaveChanges()
        {
            SaveChanges(true, 30);
        }

        /// <summary>Writes added, changed and deleted rows to the database in one step, then accepts them.</summary>
        public void SaveChanges(bool saveAuditLog, int timeout)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(ObjectContext));
            }
            if (DbDataStore != null && DataSet.HasChanges())
            {
                WriteChanges();
            }
            DataSet.AcceptChanges();
            foreach (Dictionary<DataRow, EntityObject> objects in identity.Values)
            {
                foreach (DataRow row in objects.Keys.Where(r => r.RowState == DataRowState.Detached).ToList())
                {
                    objects.Remove(row);
                }
            }
        }

        /// <summary>Forgets every object and row; objects already handed out keep their (old) rows.</summary>
        public void Clear()
        {
            DataSet = new DataSet("ObjectContext");
            tableMaps.Clear();
            identity.Clear();
            synced.Clear();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>EntityMap.GetMap by type or name, and empty entity lists.</summary>
        public static class EntityMapFactory
        {
            public static IEntityMap GetMap(Type type)
            {
                return EntityMap.For(type);
            }

            public static IEntityMap GetMap(Type type, bool create)
            {
                return EntityMap.For(type);
            }

            /// <summary>The map of the entity class or table of that name (a full type name is accepted).</summary>
            public static IEntityMap GetMap(string name)
            {
                return EntityMap.ForName(name);
            }

            public static IEntityObjectList<T> CreateEntityList<T>()
            {
                return new EntityObjectList<T>();
            }
        }
    }
}
