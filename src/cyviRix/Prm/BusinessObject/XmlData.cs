/*
 * Gives typed access to XML stored in a text column of an entity row. XmlData parses the column
 * into an element tree when it is built and again after Set. SetChanged(true) writes the tree back
 * as unformatted text. XmlValues reads child element values as strings, Guids, ints, bools and
 * dates, and writes them in invariant formats that those readers parse back.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Typed view over an XML text column of an entity. The text is read when the view is made
    /// and again after Set; changes made through the view reach the column on SetChanged(true).
    /// </summary>
    public abstract class XmlData : XmlProperty
    {
        /// <summary>
        /// Null when the column is empty, until Root first creates an empty element named RootName.
        /// </summary>
        private XElement root;

        protected XmlData(IEntityObject owner, string column, string rootName)
        {
            Owner = owner;
            Column = column;
            RootName = rootName;
            // Load runs last, so it sees the Owner and Column set just above.
            Load();
        }

        public IEntityObject Owner { get; }

        public string Column { get; }

        public string RootName { get; }

        /// <summary>
        /// The root element, made empty when the column holds no XML.
        /// </summary>
        protected XElement Root => root ?? (root = new XElement(RootName));

        public override void Set(string xml)
        {
            // An empty or null xml is stored as DBNull rather than as an empty string.
            Owner.Row[Column] = string.IsNullOrEmpty(xml) ? (object)DBNull.Value : xml;
            // Reparses the column, discarding any edits to the tree not yet written by SetChanged.
            Load();
        }

        public void SetChanged(bool changed)
        {
            if (changed)
            {
                // If Root was read, root is non-null and an empty root element is written. Only a
                // view whose tree was never created writes DBNull.
                Owner.Row[Column] = root == null ? (object)DBNull.Value : root.ToString(SaveOptions.DisableFormatting);
            }
        }

        public override string ToString()
        {
            // Returns the column text, not the tree, so edits show here only after
            // SetChanged(true).
            return Owner.Row[Column] as string;
        }

        private void Load()
        {
            string text = Owner.Row[Column] as string;
            // Whitespace-only text counts as no XML; malformed text makes XElement.Parse throw.
            root = string.IsNullOrWhiteSpace(text) ? null : XElement.Parse(text);
        }
    }

    /// <summary>
    /// Reads and writes child element values of an XML element.
    /// </summary>
    internal static class XmlValues
    {
        public static string GetString(XElement parent, string name)
        {
            // A missing parent or child element gives null.
            return parent?.Element(name)?.Value;
        }

        public static Guid GetGuid(XElement parent, string name)
        {
            string text = GetString(parent, name);
            // A missing or empty value gives Guid.Empty; text that is not a Guid makes the
            // constructor throw.
            return string.IsNullOrEmpty(text) ? Guid.Empty : new Guid(text);
        }

        public static Guid? GetNullableGuid(XElement parent, string name)
        {
            string text = GetString(parent, name);
            return string.IsNullOrEmpty(text) ? (Guid?)null : new Guid(text);
        }

        public static int GetInt(XElement parent, string name)
        {
            string text = GetString(parent, name);
            // XmlConvert.ToInt32 reads the XML number format; an empty value gives 0.
            return string.IsNullOrEmpty(text) ? 0 : XmlConvert.ToInt32(text);
        }

        public static bool GetBool(XElement parent, string name)
        {
            return GetNullableBool(parent, name) ?? false;
        }

        public static bool? GetNullableBool(XElement parent, string name)
        {
            string text = GetString(parent, name);
            // Only "1" and "true" in any case read as true. Any other non-empty text, such as "0"
            // or "yes", reads as false.
            return string.IsNullOrEmpty(text) ? (bool?)null : (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        public static DateTime GetDateTime(XElement parent, string name)
        {
            string text = GetString(parent, name);
            // RoundtripKind keeps the Kind of text written with the "o" format by Set.
            return string.IsNullOrEmpty(text) ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public static void Set(XElement parent, string name, object value)
        {
            if (value == null)
            {
                // Setting null removes the element instead of leaving an empty one.
                parent.Element(name)?.Remove();
                return;
            }

            string text;
            if (value is bool b)
            {
                text = b ? "true" : "false";
            }
            else if (value is DateTime d)
            {
                // The round-trip "o" format, for example 2020-01-02T03:04:05.0000000, is what
                // GetDateTime parses back.
                text = d.ToString("o", CultureInfo.InvariantCulture);
            }
            else
            {
                // Invariant culture writes 1.5m as "1.5" in every culture, so the readers parse it
                // back.
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // SetElementValue replaces the value of an existing child or adds a new one.
            parent.SetElementValue(name, text);
        }

        public static XElement GetOrAdd(XElement parent, string name)
        {
            XElement element = parent.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                parent.Add(element);
            }
            return element;
        }
    }
}
