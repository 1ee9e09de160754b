using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Xml
{
    /// <summary>
    /// LINQ to XML helpers. The element methods are extension methods and accept a null element
    /// (nothing to read: the default is returned).
    /// </summary>
    public static class XUtil
    {
        /// <summary>
        /// Parses XML text into its root element. Returns null when the text is empty or not well
        /// formed; unless <paramref name="silent"/> is set the parse error is logged, and shown to
        /// the user when an <paramref name="owner"/> window is given.
        /// </summary>
        public static XElement TryParse(string xml, bool silent = false, IWin32Window owner = null)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            try
            {
                return XElement.Parse(xml);
            }
            catch (XmlException exception)
            {
                if (!silent)
                {
                    Logging.LogError(Logging.MyLogger, "XML could not be parsed: " + exception.Message, exception);
                    if (owner != null)
                    {
                        MessageBox.Show(owner, exception.Message, "XML error");
                    }
                }
                return null;
            }
        }

        public static bool HasAttribute(this XElement element, string name)
        {
            return element?.Attribute(name) != null;
        }

        /// <summary>
        /// The attribute's text, or an empty string when the element or attribute is missing.
        /// </summary>
        public static string GetAttributeValue(this XElement element, string name)
        {
            return element?.Attribute(name)?.Value ?? string.Empty;
        }

        /// <summary>
        /// The attribute converted to <typeparamref name="T"/>, or default(T) when it is missing or
        /// does not convert.
        /// </summary>
        public static T GetAttributeValue<T>(this XElement element, string name)
        {
            return GetAttributeValue(element, name, default(T));
        }

        /// <summary>
        /// The attribute converted to <typeparamref name="T"/> (invariant culture; bool also takes
        /// 1/0, Color takes names, "#RRGGBB" and "R, G, B"), or <paramref name="defaultValue"/> when it
        /// is missing or does not convert.
        /// </summary>
        public static T GetAttributeValue<T>(this XElement element, string name, T defaultValue)
        {
            XAttribute attribute = element?.Attribute(name);
            return attribute == null ? defaultValue : ConvertValue(attribute.Value, defaultValue);
        }

        /// <summary>
        /// Writes the attribute as invariant text. An attribute that is missing is added only when
        /// <paramref name="addIfMissing"/> is set.
        /// </summary>
        public static void SetAttributeValue<T>(this XElement element, string name, T value, bool addIfMissing)
        {
            if (element.Attribute(name) == null && !addIfMissing)
            {
                return;
            }
            element.SetAttributeValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A namespace manager that maps <paramref name="prefix"/> to the default namespace of the
        /// document's root, for XPath queries on documents with a default namespace.
        /// </summary>
        public static XmlNamespaceManager GetDefaultNamespaceManager(XDocument document, string prefix)
        {
            var namespaceManager = new XmlNamespaceManager(new NameTable());
            string defaultNamespace = document.Root?.GetDefaultNamespace().NamespaceName ?? string.Empty;
            namespaceManager.AddNamespace(prefix, defaultNamespace);
            return namespaceManager;
        }

        /// <summary>
        /// The text of the first element the XPath selects, or null when none is selected.
        /// </summary>
        public static string GetElementText(XDocument document, string xpath, IXmlNamespaceResolver namespaceResolver = null)
        {
            XElement element = namespaceResolver == null
                ? document.XPathSelectElement(xpath)
                : document.XPathSelectElement(xpath, namespaceResolver);
            return element?.Value;
        }

        /// <summary>
        /// The markup of the element's child nodes, without the element's own tags.
        /// </summary>
        public static string InnerXml(XElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }
            return string.Concat(element.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>
        /// Turns escaped XML text (as XText.ToString returns it) back into plain text.
        /// </summary>
        public static string XmlSpecialCharactersUnescape(string text)
        {
            return XmlLib.Unescape(text);
        }

        /// <summary>
        /// Converts attribute or element text to <typeparamref name="T"/>, or returns
        /// <paramref name="defaultValue"/> when the text is missing or does not convert.
        /// </summary>
        internal static T ConvertValue<T>(string text, T defaultValue)
        {
            if (text == null)
            {
                return defaultValue;
            }

            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string) || type == typeof(object))
            {
                return (T)(object)text;
            }

            string trimmed = text.Trim();
            if (trimmed.Length == 0)
            {
                return defaultValue;
            }

            if (type == typeof(bool))
            {
                bool flag;
                if (bool.TryParse(trimmed, out flag))
                {
                    return (T)(object)flag;
                }
                if (trimmed == "1" || trimmed == "0")
                {
                    return (T)(object)(trimmed == "1");
                }
                return defaultValue;
            }

            try
            {
                object value = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(trimmed);
                return value == null ? defaultValue : (T)value;
            }
            catch (Exception)
            {
                // TypeConverters report bad text with several exception types (plain Exception for numbers).
                return defaultValue;
            }
        }
    }
}
