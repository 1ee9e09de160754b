// Stand-in for SQL Server: the implicit conversions of stored, loaded and parameter values to a column type.
using System;
using System.Globalization;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Converts values to a column's type the way SQL Server converts them implicitly (strings to
    /// uniqueidentifier, bit, datetime and numbers; numbers to bit). Null and DBNull become DBNull.
    /// </summary>
    internal static class SqlValue
    {
        public static object ChangeType(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is string text)
            {
                return Parse(text, type);
            }
            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString());
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses text (an XML data value or a string parameter) as type; blank non-strings are null.</summary>
        public static object Parse(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            text = text.Trim();
            if (text.Length == 0)
            {
                return DBNull.Value;
            }
            if (type == typeof(Guid))
            {
                return new Guid(text);
            }
            if (type == typeof(bool))
            {
                return text == "1" || (text != "0" && bool.Parse(text));
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
