using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using Neo.Core;

namespace FrameworkBO.Util
{
    /// <summary>
    /// Writes entity objects into an import/export document in the form ImportExport.Import reads:
    /// one element per object, named after its entity class, under the document's root. The
    /// primary key goes in the "uid" attribute and every other column in an attribute of its own
    /// name: "NULL" for a null value, dates in round-trip form, binary data as hexadecimal text
    /// (see <see cref="StringToByteArray"/>), other values as invariant text.
    /// </summary>
    public class ImportExportUtil
    {
        /// <summary>
        /// Writes the object as the first element under the root. An export writes the object it
        /// starts from before the objects that object brings along, so that object ends up as the
        /// root's last child, where Import looks for it.
        /// </summary>
        public static void GenerateXmlForEntityObject(XmlDocument doc, IEntityObject eo)
        {
            IEntityMap entityMap = eo.EntityMap;
            DataRow row = eo.Row;
            string keyColumn = entityMap.PrimaryKeyColumns[0];

            XmlElement element = doc.CreateElement(entityMap.ObjectType.Name);
            element.SetAttribute("uid", Format(row[keyColumn]));
            foreach (DataColumn column in row.Table.Columns)
            {
                if (!string.Equals(column.ColumnName, keyColumn, StringComparison.OrdinalIgnoreCase))
                {
                    element.SetAttribute(column.ColumnName, Format(row[column]));
                }
            }
            doc.DocumentElement.PrependChild(element);
        }

        /// <summary>
        /// The bytes of hexadecimal text, two digits a byte (as written for binary columns).
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Hexadecimal text must have two digits a byte.");
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Writes the object alone, without the objects it relates to. Unless includeSystemObjects,
        /// an object with a UserDefined column is written only when it is user defined (1).
        /// </summary>
        public void ExportGeneric(XmlDocument doc, IEntityObject eo, bool includeSystemObjects)
        {
            if (includeSystemObjects || !eo.EntityMap.HasColumn("UserDefined") || eo.GetProperty<short>("UserDefined") == (short)1)
            {
                GenerateXmlForEntityObject(doc, eo);
            }
        }

        private static string Format(object value)
        {
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            if (value is byte[] bytes)
            {
                var hex = new StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes)
                {
                    hex.Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
                return hex.ToString();
            }
            if (value is DateTime date)
            {
                return date.ToString("o", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
