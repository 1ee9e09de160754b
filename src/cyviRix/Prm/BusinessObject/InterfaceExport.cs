using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Exports a business object as XML for an outside interface.
    /// </summary>
    public class InterfaceExport
    {
        /// <summary>
        /// A document whose root element is named after the export (and is its first child: no
        /// XML declaration). An entity becomes an element named after its class with one child
        /// element per column that has a value (binary columns left out), followed by one such
        /// element, named after the relation, for each related entity it has (to-one relations,
        /// one level deep). Dates are written as ISO 8601 ("o"), other values in the invariant
        /// culture.
        /// </summary>
        public XmlDocument Export(string exportName, object businessObject)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(XmlConvert.EncodeLocalName(exportName));
            document.AppendChild(root);
            if (businessObject is EntityObject entity)
            {
                XmlElement element = ExportEntity(document, entity, entity.GetType().Name);
                foreach (PropertyInfo property in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0 && typeof(EntityObject).IsAssignableFrom(p.PropertyType))
                    .OrderBy(p => p.Name, StringComparer.Ordinal))
                {
                    if (property.GetValue(entity) is EntityObject related)
                    {
                        element.AppendChild(ExportEntity(document, related, property.Name));
                    }
                }
                root.AppendChild(element);
            }
            else if (businessObject != null)
            {
                root.InnerText = Convert.ToString(businessObject, CultureInfo.InvariantCulture);
            }
            return document;
        }

        private static XmlElement ExportEntity(XmlDocument document, EntityObject entity, string name)
        {
            XmlElement element = document.CreateElement(XmlConvert.EncodeLocalName(name));
            foreach (DataColumn column in entity.Row.Table.Columns)
            {
                object value = entity.Row.RowState == DataRowState.Deleted ? DBNull.Value : entity.Row[column];
                if (value is DBNull || value is byte[])
                {
                    continue;
                }
                XmlElement child = document.CreateElement(XmlConvert.EncodeLocalName(column.ColumnName));
                child.InnerText = value is DateTime date
                    ? date.ToString("o", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                element.AppendChild(child);
            }
            return element;
        }
    }
}
