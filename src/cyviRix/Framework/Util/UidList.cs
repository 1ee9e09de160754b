using System;
using System.Xml;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Settings kept per Uid in one XML text: &lt;UidList&gt;&lt;item Uid="..."&gt;...&lt;/item&gt;&lt;/UidList&gt;.
    /// </summary>
    public class UidList
    {
        private readonly XmlDocument document = new XmlDocument();

        public UidList(string xml)
        {
            // Null or empty text starts an empty list, so GetItem finds nothing. Any other text
            // must be well-formed XML, or LoadXml throws.
            document.LoadXml(string.IsNullOrEmpty(xml) ? "<UidList/>" : xml);
        }

        /// <summary>The item stored under the Uid, or null.</summary>
        public item GetItem(Guid uid)
        {
            // Only direct item children are searched. Uid attributes that do not parse are
            // skipped, and with duplicates the first one wins.
            foreach (XmlElement element in document.DocumentElement.SelectNodes("item"))
            {
                Guid itemUid;
                if (Guid.TryParse(element.GetAttribute("Uid"), out itemUid) && itemUid == uid)
                {
                    return new item(element);
                }
            }
            return null;
        }

        public class item
        {
            public item(XmlElement element)
            {
                Element = element;
            }

            public XmlElement Element { get; }
        }
    }
}
