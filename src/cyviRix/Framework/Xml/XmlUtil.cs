using System.Xml;
using cyviRix.Framework.Util;
using log4net;

namespace cyviRix.Framework.Xml
{
    /// <summary>
    /// System.Xml (DOM) helpers. The element and node methods accept null (nothing to read: the
    /// default is returned).
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// The attribute converted to <typeparamref name="T"/>, or default(T) when it is missing or
        /// does not convert.
        /// </summary>
        public static T GetAttributeValue<T>(this XmlElement element, string name)
        {
            return GetAttributeValue(element, name, default(T));
        }

        /// <summary>
        /// The attribute converted to <typeparamref name="T"/> (invariant culture), or
        /// <paramref name="defaultValue"/> when the element or attribute is missing or the text does
        /// not convert.
        /// </summary>
        public static T GetAttributeValue<T>(this XmlElement element, string name, T defaultValue)
        {
            if (element == null || !element.HasAttribute(name))
            {
                return defaultValue;
            }
            return XUtil.ConvertValue(element.GetAttribute(name), defaultValue);
        }

        /// <summary>
        /// The node's text converted to <typeparamref name="T"/>, or default(T) when the node is
        /// missing or the text does not convert.
        /// </summary>
        public static T GetElementValue<T>(XmlNode node)
        {
            return GetElementValue(node, default(T));
        }

        /// <summary>
        /// The node's text converted to <typeparamref name="T"/>, or <paramref name="defaultValue"/>
        /// when the node is missing or the text does not convert.
        /// </summary>
        public static T GetElementValue<T>(XmlNode node, T defaultValue)
        {
            return node == null ? defaultValue : XUtil.ConvertValue(node.InnerText, defaultValue);
        }

        /// <summary>
        /// Loads XML text without resolving external entities or DTDs (unless a resolver is given).
        /// Text that is empty or not well formed gives an empty document; the error is logged to
        /// <paramref name="logger"/>, or to the framework log when it is null.
        /// </summary>
        public static XmlDocument SafeLoadXml(string xml, XmlResolver xmlResolver, ILog logger)
        {
            var document = new XmlDocument { XmlResolver = xmlResolver };
            if (string.IsNullOrEmpty(xml))
            {
                return document;
            }

            try
            {
                document.LoadXml(xml);
            }
            catch (XmlException exception)
            {
                Logging.LogError(logger, "XML could not be loaded: " + exception.Message, exception);
                document = new XmlDocument { XmlResolver = xmlResolver };
            }
            return document;
        }
    }
}
