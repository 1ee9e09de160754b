using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FrameworkBO.Util.DataFormatters.ContentSourceDtos;
using FrameworkBO.Util.DataFormatters.ContentSourceUtils;

namespace FrameworkBO.Util.DataFormatters.ContentSourceMappers
{
    /// <summary>
    /// Reads a group box of a designer form: its radio buttons or check boxes from the layout, and
    /// which of them are checked from the saved data.
    /// </summary>
    public class GroupBoxMapper
    {
        /// <summary>
        /// The group box of the saved control data (userDataNode) and its layout element (formData),
        /// or null without saved data. A child is checked when the group's Checked attribute names it
        /// (names separated by ';'), or when the saved data has an element of the child's name whose
        /// Checked is "true" or its own name. The group shows check boxes when its layout property
        /// ControlsToPrint is CheckBox, or when it holds check boxes and no radio buttons.
        /// Without a layout element the saved Checked/Label give one radio button.
        /// </summary>
        public GroupBoxDto Map(XmlInformationDto xmlInformation)
        {
            XmlNode userDataNode = xmlInformation == null ? null : xmlInformation.userDataNode;
            if (userDataNode == null)
            {
                return null;
            }

            GroupBoxDto groupBox = new GroupBoxDto
            {
                name = userDataNode.Name,
                displayType = GroupBoxDto.DisplayType.RadioButton,
                children = new List<IFormattingModelDto>()
            };
            string checkedNames = Attribute(userDataNode, "Checked");

            XmlElement layout = xmlInformation.formData;
            if (layout == null)
            {
                groupBox.children.Add(new RadioButtonDto
                {
                    name = userDataNode.Name,
                    value = !string.IsNullOrEmpty(checkedNames),
                    label = Attribute(userDataNode, "Label") ?? checkedNames
                });
                return groupBox;
            }

            List<XmlElement> controls = layout.GetElementsByTagName("Object").Cast<XmlElement>()
                .Where(e => IsType(e, ControlTypes.RadioButton) || IsType(e, ControlTypes.CheckBox))
                .ToList();
            string controlsToPrint = Property(layout, "ControlsToPrint");
            bool checkBoxes = controlsToPrint != null
                ? controlsToPrint.Trim().Equals(ControlTypes.CheckBox, StringComparison.OrdinalIgnoreCase)
                : controls.Any(e => IsType(e, ControlTypes.CheckBox)) && !controls.Any(e => IsType(e, ControlTypes.RadioButton));
            if (checkBoxes)
            {
                groupBox.displayType = GroupBoxDto.DisplayType.CheckBox;
            }

            foreach (XmlElement control in controls)
            {
                string name = control.GetAttribute("name");
                string label = Property(control, "Text") ?? name;
                bool isChecked = IsChecked(xmlInformation.userData, checkedNames, name, label);
                if (IsType(control, ControlTypes.CheckBox))
                {
                    groupBox.children.Add(new CheckBoxDto { name = name, label = label, value = isChecked });
                }
                else
                {
                    groupBox.children.Add(new RadioButtonDto { name = name, label = label, value = isChecked });
                }
            }
            return groupBox;
        }

        private static bool IsChecked(XmlDocument userData, string checkedNames, string name, string label)
        {
            if (!string.IsNullOrEmpty(checkedNames)
                && checkedNames.Split(';').Select(n => n.Trim()).Any(n => n.Length > 0 && (n == name || n == label)))
            {
                return true;
            }
            if (userData == null || string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (XmlNode node in userData.GetElementsByTagName(name))
            {
                string value = Attribute(node, "Checked");
                if (value != null && (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True when the layout element's type is the control type or its Prm version.</summary>
        private static bool IsType(XmlElement element, string controlType)
        {
            string type = ContentSourceUtil.LayoutTypeName(element);
            return type == controlType || type == "Prm" + controlType;
        }

        private static string Property(XmlElement element, string name)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement property && property.LocalName == "Property" && property.GetAttribute("name") == name)
                {
                    return property.InnerText;
                }
            }
            return null;
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }
    }
}
