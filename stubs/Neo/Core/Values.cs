// Stand-in for the Neo ORM: conversion, SQL-like comparison and property-path resolution of entity values.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Stubs.SqlServer;

namespace Neo.Core
{
    internal static class Values
    {
        private static readonly ConcurrentDictionary<string, PropertyInfo> Properties = new ConcurrentDictionary<string, PropertyInfo>();

        /// <summary>Converts a column value (DBNull for null) to a property type: Nullable, NeoDate and enums included.</summary>
        public static object FromColumn(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return target == typeof(NeoDate) ? NeoDate.Null : (type.IsValueType && target == type ? Activator.CreateInstance(type) : null);
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(NeoDate))
            {
                return (NeoDate)(DateTime)SqlValue.ChangeType(value, typeof(DateTime));
            }
            if (target.IsEnum && !(value is string))
            {
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            }
            object converted = SqlValue.ChangeType(value, target);
            return converted is DBNull ? FromColumn(null, type) : converted;
        }

        /// <summary>Converts a property or parameter value to a column type; null and NeoDate.Null become DBNull.</summary>
        public static object ToColumn(object value, Type columnType)
        {
            return SqlValue.ChangeType(Normalize(value), columnType);
        }

        /// <summary>DBNull and NeoDate.Null become null, a NeoDate its DateTime, an enum its number, a char a string.</summary>
        public static object Normalize(object value)
        {
            switch (value)
            {
                case DBNull _:
                    return null;
                case NeoDate date:
                    return date.HasValue ? (object)date.Value : null;
                case Enum _:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case char c:
                    return c.ToString();
                default:
                    return value;
            }
        }

        /// <summary>
        /// Compares two non-null normalized values as SQL Server would: strings case-insensitively
        /// without trailing blanks, a string against a Guid, date, bit or number converted first.
        /// </summary>
        public static int Compare(object left, object right)
        {
            if (left is string && !(right is string))
            {
                left = Coerce((string)left, right);
            }
            else if (right is string && !(left is string))
            {
                right = Coerce((string)right, left);
            }
            if (left is string a && right is string b)
            {
                // Case is always ignored here, by ordinal rules. SQL Server follows the collation
                // of the column or database, which may be case- or accent-sensitive.
                return string.Compare(a.TrimEnd(), b.TrimEnd(), StringComparison.OrdinalIgnoreCase);
            }
            if (IsNumber(left) && IsNumber(right))
            {
                if (left is double || left is float || right is double || right is float)
                {
                    return Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
                }
                return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
            }
            if (left is byte[] x && right is byte[] y)
            {
                return string.CompareOrdinal(Convert.ToBase64String(x), Convert.ToBase64String(y));
            }
            if (left.GetType() == right.GetType() && left is IComparable comparable)
            {
                return comparable.CompareTo(right);
            }
            return string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>SQL LIKE with % and _, case-insensitive.</summary>
        public static bool Like(object value, object pattern)
        {
            if (value == null || pattern == null)
            {
                return false;
            }
            // Brackets are matched literally here, and no escape character is recognised. SQL
            // Server's LIKE treats [abc] and [^abc] as character sets and supports an ESCAPE
            // clause.
            string regex = "^" + Regex.Escape(Convert.ToString(pattern, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>Expands nested arrays and lists (not strings or byte arrays) into one list.</summary>
        public static List<object> Flatten(IEnumerable values)
        {
            var result = new List<object>();
            foreach (object value in values ?? new object[] { null })
            {
                if (IsList(value))
                {
                    result.AddRange(Flatten((IEnumerable)value));
                }
                else
                {
                    result.Add(value);
                }
            }
            return result;
        }

        /// <summary>
        /// Follows a dotted path from item. A column is read raw (null for DBNull), otherwise the
        /// public property; a to-many list on the way gives all its elements; a missing related
        /// object ends that branch. A leading "BusinessObject." or the entity's own table name is skipped.
        /// </summary>
        public static List<object> ResolvePath(object item, string path)
        {
            string[] segments = path.Split('.');
            var current = new List<object> { item };
            for (int i = 0; i < segments.Length; i++)
            {
                bool last = i == segments.Length - 1;
                var next = new List<object>();
                foreach (object target in current.Where(t => t != null))
                {
                    if (i == 0 && !last && IsSelf(target, segments[0]))
                    {
                        next.Add(target);
                        continue;
                    }
                    object value = Member(target, segments[i]);
                    if (!last && IsList(value))
                    {
                        next.AddRange(((IEnumerable)value).Cast<object>());
                    }
                    else
                    {
                        next.Add(value);
                    }
                }
                current = next;
            }
            return current;
        }

        /// <summary>The public instance property of that name (any case), cached.</summary>
        public static PropertyInfo FindProperty(Type type, string name)
        {
            return Properties.GetOrAdd(type.FullName + "|" + name, key => type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.GetIndexParameters().Length == 0));
        }

        private static object Member(object target, string name)
        {
            if (target is EntityObject entity)
            {
                return entity.ReadMember(name);
            }
            PropertyInfo property = FindProperty(target.GetType(), name)
                ?? throw new ArgumentException("'" + name + "' is not a property of " + target.GetType().Name + ".");
            return property.GetValue(target);
        }

        private static bool IsSelf(object target, string segment)
        {
            bool named = string.Equals(segment, "BusinessObject", StringComparison.OrdinalIgnoreCase)
                || string.Equals(segment, target.GetType().Name, StringComparison.OrdinalIgnoreCase)
                || (target is EntityObject entity && string.Equals(segment, entity.Row.Table.TableName, StringComparison.OrdinalIgnoreCase));
            return named && !(target is EntityObject e && e.Row.Table.Columns.Contains(segment)) && FindProperty(target.GetType(), segment) == null;
        }

        private static bool IsList(object value)
        {
            return value is IEnumerable && !(value is string) && !(value is byte[]);
        }

        private static bool IsNumber(object value)
        {
            return value is bool || value is byte || value is sbyte || value is short || value is ushort || value is int
                || value is uint || value is long || value is ulong || value is decimal || value is double || value is float;
        }

        private static object Coerce(string text, object like)
        {
            Type type = IsNumber(like) && !(like is bool) ? typeof(decimal) : like.GetType();
            try
            {
                object value = SqlValue.Parse(text, type);
                return value is DBNull ? text : value;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return text;
            }
        }
    }
}
