// Stand-in for the Neo ORM: the base of an entity property that is a typed view over an XML text column,
// and the attribute that makes a wrapped property a column of a plain type.
using System;

namespace Neo.Core
{
    public abstract class XmlProperty
    {
        protected XmlProperty()
        {
        }

        /// <summary>Replaces the column's XML.</summary>
        public abstract void Set(string xml);
    }

    /// <summary>Marks a property whose type wraps a column value; the column holds <see cref="ColumnType"/>.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute(Type columnType)
        {
            ColumnType = columnType;
        }

        public Type ColumnType { get; }
    }
}
