// Stand-in for the Neo ORM: the entity base class over a DataRow of the context's DataSet, and its interfaces.
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Neo.Core
{
    /// <summary>Access to an object's properties by name.</summary>
    public interface IGeneralObject
    {
        object GetProperty(string name);

        T GetProperty<T>(string name);

        void SetProperty(string name, object value);
    }

    public interface IEntityObject : IGeneralObject
    {
        DataRow Row { get; }

        ObjectContext Context { get; }

        IEntityMap EntityMap { get; }

        bool IsDBNullValue(string column);

        void Delete();
    }

    /// <summary>Names the table and primary key of an entity class when they differ from ClassName / ClassNameUid.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EntityAttribute : Attribute
    {
        public string TableName { get; set; }

        public string PrimaryKey { get; set; }
    }

    public abstract class GeneralObject : IGeneralObject
    {
        protected GeneralObject(ObjectContext context)
        {
            Context = context;
        }

        public ObjectContext Context { get; }

        public abstract object GetProperty(string name);

        public T GetProperty<T>(string name)
        {
            return (T)Values.FromColumn(GetProperty(name), typeof(T));
        }

        public abstract void SetProperty(string name, object value);
    }

    /// <summary>
    /// Base of every entity: the properties of a generated entity read and write its row with
    /// Get/Set; relations are found through the context.
    /// </summary>
    public abstract class EntityObject : GeneralObject, IEntityObject
    {
        protected EntityObject(DataRow row, ObjectContext context)
            : base(context)
        {
            Row = row;
        }

        public DataRow Row { get; }

        public IEntityMap EntityMap => Neo.Framework.EntityMap.For(GetType());

        public object[] PrimaryKeyValues => EntityMap.PrimaryKeyColumns.Select(column => Read(column)).ToArray();

        public bool IsDBNullValue(string column)
        {
            return Read(column) is DBNull;
        }

        public void Delete()
        {
            if (Row.RowState != DataRowState.Deleted && Row.RowState != DataRowState.Detached)
            {
                Row.Delete();
            }
        }

        /// <summary>The public property of that name, else the column (null for DBNull).</summary>
        public override object GetProperty(string name)
        {
            PropertyInfo property = Values.FindProperty(GetType(), name);
            if (property != null)
            {
                return property.GetValue(this);
            }
            return Values.Normalize(Read(name));
        }

        /// <summary>Sets the column of that name (converted to its type), else the public property.</summary>
        public override void SetProperty(string name, object value)
        {
            DataColumn column = Row.Table.Columns[name];
            if (column != null)
            {
                Write(column, value);
                return;
            }
            PropertyInfo property = Values.FindProperty(GetType(), name);
            if (property == null || !property.CanWrite)
            {
                throw new ArgumentException("'" + name + "' is not a column or writable property of " + GetType().Name + ".");
            }
            property.SetValue(this, Values.FromColumn(value, property.PropertyType));
        }

        /// <summary>Reads a column (default: the calling property's name); DBNull gives default(T) or NeoDate.Null.</summary>
        protected T Get<T>([CallerMemberName] string column = null)
        {
            return (T)Values.FromColumn(Read(column), typeof(T));
        }

        /// <summary>Writes a column (default: the calling property's name); null gives DBNull.</summary>
        protected void Set<T>(T value, [CallerMemberName] string column = null)
        {
            Write(Column(column), value);
        }

        /// <summary>The entity whose primary key is the value of foreignKeyColumn, or null.</summary>
        protected TEntity GetRelated<TEntity>(string foreignKeyColumn) where TEntity : EntityObject
        {
            object key = Read(foreignKeyColumn);
            return key is DBNull ? null : (TEntity)Context.FindByKey(Neo.Framework.EntityMap.For(typeof(TEntity)), key, false);
        }

        protected void SetRelated(string foreignKeyColumn, EntityObject value)
        {
            Write(Column(foreignKeyColumn), value?.PrimaryKeyValues[0]);
        }

        /// <summary>The entities whose childForeignKeyColumn holds this entity's primary key.</summary>
        protected IEntityObjectList<TEntity> GetRelatedList<TEntity>(string childForeignKeyColumn) where TEntity : EntityObject
        {
            object key = Read(EntityMap.PrimaryKeyColumn);
            var children = Context.Select(Neo.Framework.EntityMap.For(typeof(TEntity)), new ComparisonQualifier(new PathOperand(childForeignKeyColumn), "=", new ValueOperand(key)), false);
            return new EntityObjectList<TEntity>(children.Cast<TEntity>());
        }

        /// <summary>Column first (null for DBNull), then public property: the member a qualifier path names.</summary>
        internal object ReadMember(string name)
        {
            if (Row.Table.Columns.Contains(name))
            {
                return Values.Normalize(Read(name));
            }
            PropertyInfo property = Values.FindProperty(GetType(), name)
                ?? throw new ArgumentException("'" + name + "' is not a column or property of " + GetType().Name + ".");
            return property.GetValue(this);
        }

        internal object Read(string column)
        {
            DataColumn dataColumn = Column(column);
            return Row.RowState == DataRowState.Deleted ? Row[dataColumn, DataRowVersion.Original] : Row[dataColumn];
        }

        private DataColumn Column(string name)
        {
            return Row.Table.Columns[name]
                ?? throw new ArgumentException("Column '" + name + "' is not in table '" + Row.Table.TableName + "'.");
        }

        private void Write(DataColumn column, object value)
        {
            object converted = Values.ToColumn(value, column.DataType);
            if (!Equals(Row[column], converted))
            {
                Row[column] = converted;
            }
        }
    }

    /// <summary>Identifies an entity by its table and primary key.</summary>
    public sealed class ObjectId
    {
        private readonly string table;
        private readonly object[] keys;

        public ObjectId(IEntityObject entityObject)
        {
            DataRowVersion version = entityObject.Row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
            table = entityObject.Row.Table.TableName;
            keys = entityObject.EntityMap.PrimaryKeyColumns.Select(column => entityObject.Row[column, version]).ToArray();
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId other
                && string.Equals(table, other.table, StringComparison.OrdinalIgnoreCase)
                && keys.SequenceEqual(other.keys);
        }

        public override int GetHashCode()
        {
            return keys.Aggregate(StringComparer.OrdinalIgnoreCase.GetHashCode(table), (hash, key) => (hash * 31) + (key?.GetHashCode() ?? 0));
        }
    }
}
