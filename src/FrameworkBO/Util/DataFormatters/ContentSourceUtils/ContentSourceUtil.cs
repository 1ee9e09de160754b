using System;
using System.Xml;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceUtils
{
    /// <summary>
    /// Tests on designer-form XML: the saved data of a control (user data) and its element in the
    /// form layout (&lt;Object type="Namespace.ControlType, Assembly" name="ControlName"&gt;). Every
    /// test answers false for null.
    /// </summary>
    public static class ContentSourceUtil
    {
        /// <summary>Adds the DTO's element to result, unless the DTO is null.</summary>
        public static void AddXElementIfNotNull(ref XElement result, IFormattingModelDto dto)
        {
            if (dto != null)
            {
                result.Add(dto.ToXElement());
            }
        }

        /// <summary>
        /// True when the saved control data is of that control type: its Type attribute names it, or
        /// its first child element is named after it (&lt;Ctl&gt;&lt;ControlProcedureUnits …/&gt;&lt;/Ctl&gt;).
        /// </summary>
        public static bool IsControlType(this XmlNode userDataNode, string controlType)
        {
            if (userDataNode == null || string.IsNullOrEmpty(controlType))
            {
                return false;
            }
            XmlAttribute type = userDataNode.Attributes == null ? null : userDataNode.Attributes["Type"];
            if (type != null && TypeName(type.Value) == controlType)
            {
                return true;
            }
            foreach (XmlNode child in userDataNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    return child.LocalName == controlType;
                }
            }
            return false;
        }

        /// <summary>True when the layout element is a procedure-units control.</summary>
        public static bool IsControlProcedureUnit(this XmlElement formDataElement)
        {
            return LayoutTypeName(formDataElement) == ControlTypes.ControlProcedureUnits;
        }

        /// <summary>True when the layout element is a group box (PrmGroupBox or GroupBox).</summary>
        public static bool IsGroupBox(this XmlElement formDataElement)
        {
            string type = LayoutTypeName(formDataElement);
            return type == ControlTypes.PrmGroupBox || type == ControlTypes.GroupBox;
        }

        /// <summary>True for a missing attribute or an empty value.</summary>
        public static bool IsNullOrEmtpy(XmlAttribute attribute)
        {
            return attribute == null || string.IsNullOrEmpty(attribute.Value);
        }

        /// <summary>The class name of a layout element's type ("A.B.PrmGroupBox, A" gives "PrmGroupBox"), or null.</summary>
        internal static string LayoutTypeName(XmlElement formDataElement)
        {
            if (formDataElement == null || !formDataElement.HasAttribute("type"))
            {
                return null;
            }
            return TypeName(formDataElement.GetAttribute("type"));
        }

        private static string TypeName(string typeName)
        {
            string name = typeName.Split(',')[0].Trim();
            return name.Substring(name.LastIndexOf('.') + 1);
        }
    }
}
