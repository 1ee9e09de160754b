using System.Xml;

namespace FrameworkBO.Util.DataFormatters.ContentSourceUtils
{
    /// <summary>
    /// Finds controls in a designer form layout (ListFormLayout.Data, ListAssessmentForm.Data): nested
    /// &lt;Object type=".." name=".."&gt; elements with &lt;Property name=".."&gt; children.
    /// </summary>
    public class DesignerContentSourceFields
    {
        private string lastLayout;
        private XmlDocument lastDocument;

        /// <summary>
        /// The layout's Object element of the control with that name (its name attribute or its Name
        /// property), or null when the layout is empty or not XML or has no such control.
        /// </summary>
        public XmlElement GetElementByControlName(string layoutXml, string controlName)
        {
            XmlDocument document = Parse(layoutXml);
            if (document == null || string.IsNullOrEmpty(controlName))
            {
                return null;
            }
            foreach (XmlNode node in document.GetElementsByTagName("Object"))
            {
                XmlElement element = (XmlElement)node;
                if (element.GetAttribute("name") == controlName)
                {
                    return element;
                }
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child is XmlElement property && property.LocalName == "Property"
                        && property.GetAttribute("name") == "Name" && property.InnerText.Trim() == controlName)
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        private XmlDocument Parse(string layoutXml)
        {
            if (string.IsNullOrEmpty(layoutXml))
            {
                return null;
            }
            if (layoutXml != lastLayout)
            {
                lastLayout = layoutXml;
                lastDocument = new XmlDocument();
                try
                {
                    lastDocument.LoadXml(layoutXml);
                }
                catch (XmlException)
                {
                    lastDocument = null;
                }
            }
            return lastDocument;
        }
    }
}
