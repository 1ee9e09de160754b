// Stand-in for the Neo ORM: entity maps (table, key, columns, relations) made by reflection on the entity classes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Neo.Core;

namespace Neo.Core
{
    public interface IEntityMap
    {
        Type ObjectType { get; }

        string TableName { get; }

        string PrimaryKeyColumn { get; }

        string[] PrimaryKeyColumns { get; }

        /// <summary>Names of the relation properties (to-one entities and to-many lists).</summary>
        IEnumerable<string> Relations { get; }

        bool IsView { get; }

        bool IsUDFView { get; }

        bool HasColumn(string column);

        Type GetPropertyType(string property);

        bool PropertyInPrimaryKey(string property);

        RelationInfo GetRelationInfo(string relation);
    }

    /// <summary>A relation between a parent entity (the key's owner) and a child entity holding ChildKey.</summary>
    public sealed class RelationInfo
    {
        internal RelationInfo(IEntityMap parentEntity, IEntityMap childEntity, string childKey)
        {
            ParentEntity = parentEntity;
            ChildEntity = childEntity;
            ChildKey = childKey;
        }

        public IEntityMap ParentEntity { get; }

        public IEntityMap ChildEntity { get; }

        public string ChildKey { get; }

        /// <summary>Nothing declares a cascade in the entity classes, so relations have none.</summary>
        public Rule DeleteRule => Rule.None;
    }
}

namespace Neo.Framework
{
    /// <summary>
    /// The map of an entity class. Table name = class name and key = TableNameUid unless
    /// [Entity(TableName, PrimaryKey)] says otherwise. Columns are the public read/write properties
    /// of column types (string, Guid, bool, numbers, DateTime, byte[], NeoDate, enums, and Nullables
    /// of these), except XNull when X exists; a table shared by several classes gets all their columns.
    /// </summary>
    public sealed class EntityMap : IEntityMap
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<Type, EntityMap> ByType = new Dictionary<Type, EntityMap>();
        private static readonly Dictionary<string, Type> ByClassName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, List<Type>> ByTable = new Dictionary<string, List<Type>>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        private static readonly HashSet<Type> ColumnTypes = new HashSet<Type>
        {
            typeof(string), typeof(Guid), typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long),
            typeof(decimal), typeof(double), typeof(float), typeof(DateTime), typeof(byte[])
        };

        private readonly ConstructorInfo constructor;
        private Dictionary<string, Type> columns;
        private Dictionary<string, object> notNullDefaults;

        private EntityMap(Type type)
        {
            var attribute = type.GetCustomAttribute<EntityAttribute>(false);
            ObjectType = type;
            TableName = attribute?.TableName ?? type.Name;
            PrimaryKeyColumn = attribute?.PrimaryKey ?? TableName + "Uid";
            constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(DataRow), typeof(ObjectContext) }, null)
                ?? throw new InvalidOperationException(type.Name + " has no constructor (DataRow, ObjectContext).");
        }

        public Type ObjectType { get; }

        public string TableName { get; }

        public string PrimaryKeyColumn { get; }

        public string[] PrimaryKeyColumns => new[] { PrimaryKeyColumn };

        public IEnumerable<string> Relations => ObjectType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && RelatedType(p.PropertyType) != null)
            .Select(p => p.Name)
            .Distinct()
            .ToList();

        public bool IsView => TableName.StartsWith("View", StringComparison.OrdinalIgnoreCase) || TableName.IndexOf("_View", StringComparison.OrdinalIgnoreCase) >= 0;

        public bool IsUDFView => false;

        public bool HasColumn(string column)
        {
            return Columns.ContainsKey(column);
        }

        public Type GetPropertyType(string property)
        {
            return Values.FindProperty(ObjectType, property)?.PropertyType ?? (Columns.TryGetValue(property, out Type type) ? type : null);
        }

        public bool PropertyInPrimaryKey(string property)
        {
            return string.Equals(property, PrimaryKeyColumn, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A to-one property X is a relation to X's entity through column XUid (or the parent's key
        /// column); a to-many list ChildRole is a relation to Child through its column RoleUid.
        /// </summary>
        public RelationInfo GetRelationInfo(string relation)
        {
            PropertyInfo property = Values.FindProperty(ObjectType, relation);
            Type related = property == null ? null : RelatedType(property.PropertyType);
            if (related == null)
            {
                throw new ArgumentException("'" + relation + "' is not a relation of " + ObjectType.Name + ".");
            }
            EntityMap other = For(related);
            if (related == property.PropertyType)
            {
                return new RelationInfo(other, this, HasColumn(property.Name + "Uid") ? property.Name + "Uid" : other.PrimaryKeyColumn);
            }
            string role = property.Name.StartsWith(related.Name, StringComparison.Ordinal) ? property.Name.Substring(related.Name.Length) : string.Empty;
            return new RelationInfo(this, other, other.HasColumn(role + "Uid") ? role + "Uid" : PrimaryKeyColumn);
        }

        internal IReadOnlyDictionary<string, Type> Columns
        {
            get
            {
                if (columns == null)
                {
                    var result = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                    foreach (Type type in TypesOfTable())
                    {
                        foreach (KeyValuePair<string, Type> column in ColumnsOf(type).Where(c => !result.ContainsKey(c.Key)))
                        {
                            result.Add(column.Key, column.Value);
                        }
                    }
                    columns = result;
                }
                return columns;
            }
        }

        /// <summary>The map of an entity class.</summary>
        internal static EntityMap For(Type type)
        {
            lock (Sync)
            {
                if (!ByType.TryGetValue(type, out EntityMap map))
                {
                    if (!typeof(EntityObject).IsAssignableFrom(type) || type.IsAbstract)
                    {
                        throw new ArgumentException(type.Name + " is not an entity class.");
                    }
                    map = new EntityMap(type);
                    ByType.Add(type, map);
                    Register(type);
                }
                return map;
            }
        }

        /// <summary>The map of the entity class (or table) of that name; namespaces and assembly names are ignored.</summary>
        internal static EntityMap ForName(string name)
        {
            string simple = (name ?? string.Empty).Split(',')[0].Trim().Replace("[", string.Empty).Replace("]", string.Empty);
            simple = simple.Substring(simple.LastIndexOf('.') + 1);
            lock (Sync)
            {
                Type type = Lookup(simple);
                if (type == null)
                {
                    Scan();
                    type = Lookup(simple);
                }
                return type == null ? throw new ArgumentException("No entity class or table named '" + name + "' is loaded.") : For(type);
            }
        }

        /// <summary>An empty table of the entity class (or table) of that name; null when there is none.</summary>
        internal static DataTable SchemaFor(string tableName)
        {
            lock (Sync)
            {
                Type type = Lookup(tableName);
                if (type == null)
                {
                    Scan();
                    type = Lookup(tableName);
                }
                return type == null ? null : For(type).CreateTable();
            }
        }

        /// <summary>An empty table of this entity: its columns, its primary key.</summary>
        internal DataTable CreateTable()
        {
            var table = new DataTable(TableName);
            foreach (KeyValuePair<string, Type> column in Columns)
            {
                table.Columns.Add(column.Key, column.Value).DefaultValue = NotNullDefaults.TryGetValue(column.Key, out object value) ? value : DBNull.Value;
            }
            DataColumn key = table.Columns[PrimaryKeyColumn];
            if (key != null)
            {
                table.PrimaryKey = new[] { key };
            }
            return table;
        }

        /// <summary>
        /// The new-row values of the bool and number columns that no entity of the table declares
        /// nullable (as SQL Server's NOT NULL defaults give them); other columns start as DBNull.
        /// </summary>
        private Dictionary<string, object> NotNullDefaults
        {
            get
            {
                if (notNullDefaults == null)
                {
                    List<Type> types = TypesOfTable();
                    notNullDefaults = Columns
                        .Where(c => (c.Value == typeof(bool) || c.Value == typeof(decimal) || (c.Value.IsPrimitive && c.Value != typeof(char)))
                            && DeclaredNotNull(types, c.Key))
                        .ToDictionary(c => c.Key, c => Activator.CreateInstance(c.Value), StringComparer.OrdinalIgnoreCase);
                }
                return notNullDefaults;
            }
        }

        /// <summary>Whether the types declare the column, and none as nullable (or with a nullable "…Null" twin).</summary>
        private static bool DeclaredNotNull(List<Type> types, string column)
        {
            List<Type> declared = types
                .SelectMany(t => new[] { Values.FindProperty(t, column), Values.FindProperty(t, column + "Null") })
                .Where(p => p != null).Select(p => p.PropertyType).ToList();
            return declared.Count > 0 && declared.All(t => Nullable.GetUnderlyingType(t) == null);
        }

        internal EntityObject Create(DataRow row, ObjectContext context)
        {
            return (EntityObject)constructor.Invoke(new object[] { row, context });
        }

        private static Type Lookup(string name)
        {
            if (ByClassName.TryGetValue(name, out Type type))
            {
                return type;
            }
            return ByTable.TryGetValue(name, out List<Type> types) ? types[0] : null;
        }

        private List<Type> TypesOfTable()
        {
            lock (Sync)
            {
                Scan();
                var types = new List<Type> { ObjectType };
                if (ByTable.TryGetValue(TableName, out List<Type> shared))
                {
                    types.AddRange(shared.Where(t => t != ObjectType));
                }
                return types;
            }
        }

        /// <summary>Registers the entity classes of the assemblies loaded since the last scan.</summary>
        private static void Scan()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !Scanned.Contains(a)))
            {
                Scanned.Add(assembly);
                if (assembly.IsDynamic || assembly.GlobalAssemblyCache)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(EntityObject).IsAssignableFrom(t)))
                {
                    Register(type);
                }
            }
        }

        private static void Register(Type type)
        {
            if (ByClassName.ContainsKey(type.Name) && ByClassName[type.Name] != type)
            {
                return;
            }
            ByClassName[type.Name] = type;
            string table = type.GetCustomAttribute<EntityAttribute>(false)?.TableName ?? type.Name;
            if (!ByTable.TryGetValue(table, out List<Type> types))
            {
                ByTable.Add(table, types = new List<Type>());
            }
            if (!types.Contains(type))
            {
                types.Add(type);
            }
        }

        private static IEnumerable<KeyValuePair<string, Type>> ColumnsOf(Type type)
        {
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null
                    && (p.GetSetMethod() != null || typeof(XmlProperty).IsAssignableFrom(p.PropertyType) || p.IsDefined(typeof(ColumnAttribute)))
                    && p.DeclaringType != typeof(EntityObject) && p.DeclaringType != typeof(GeneralObject))
                .ToArray();
            var names = new HashSet<string>(properties.Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo property in properties)
            {
                Type underlying = Nullable.GetUnderlyingType(property.PropertyType);
                Type valueType = underlying ?? property.PropertyType;
                Type columnType = property.GetCustomAttribute<ColumnAttribute>()?.ColumnType
                    ?? (typeof(XmlProperty).IsAssignableFrom(valueType) ? typeof(string) : null)
                    ?? (valueType == typeof(NeoDate) ? typeof(DateTime)
                    : valueType.IsEnum ? Enum.GetUnderlyingType(valueType)
                    : ColumnTypes.Contains(valueType) ? valueType : null);
                if (columnType == null)
                {
                    continue;
                }
                string name = property.Name;
                if (underlying != null && name.Length > 4 && name.EndsWith("Null", StringComparison.Ordinal))
                {
                    string twin = name.Substring(0, name.Length - 4);
                    if (names.Contains(twin))
                    {
                        continue;
                    }
                    name = twin;
                }
                yield return new KeyValuePair<string, Type>(name, columnType);
            }
        }

        private static Type RelatedType(Type propertyType)
        {
            if (typeof(EntityObject).IsAssignableFrom(propertyType))
            {
                return propertyType;
            }
            return propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(IEntityObjectList<>)
                && typeof(EntityObject).IsAssignableFrom(propertyType.GetGenericArguments()[0])
                ? propertyType.GetGenericArguments()[0]
                : null;
        }
    }
}
