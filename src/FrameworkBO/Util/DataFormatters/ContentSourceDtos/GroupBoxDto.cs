/*
 * Holds a group of child control DTOs and renders it as display text or as an XML element.
 * ToString picks a child type from displayType and hands off to the matching text builder:
 * CheckBox uses the checkbox builder, and any other value, including an unset 0, uses the radio
 * button builder. ToXElement writes only the group name and leaves the children out. children must
 * be set before ToString is called, because both builders enumerate it.
 */
using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    public class GroupBoxDto : IFormattingModelDto
    {
        public enum DisplayType
        {
            RadioButton = 1,
            CheckBox = 2,
        }

        public DisplayType displayType { get; set; }
        public string name { get; set; }

        public System.Collections.Generic.List<IFormattingModelDto> children { get; set; }

        public override string ToString()
        {
            Type type = GetControlToPrint();
            if (!typeof(IFormattingModelDto).IsAssignableFrom(type))
            {
                return string.Empty;
            }

            if (type == typeof(CheckBoxDto))
            {
                return CreateTextForCheckbox();
            }
            else if (type == typeof(RadioButtonDto))
            {
                return CreateTextForRadioButton();
            }
            else
            {
                return string.Empty;
            }
        }

        public XElement ToXElement()
        {
            var result = new XElement(ControlTypes.PrmGroupBox);
            result.SetAttributeValue("Name", name ?? "");
            return result;
        }

        private Type GetControlToPrint()
        {
            if (displayType == DisplayType.CheckBox)
            {
                return typeof(CheckBoxDto);
            }
            else
            {
                return typeof(RadioButtonDto);
            }
        }

        private string CreateTextForCheckbox()
        {
            var sb = new StringBuilder();
            // Keeps only checkboxes whose GetLabelIfChecked result is non-empty, then sorts them
            // by label; e.g. selected labels "B" and "A" produce "A, B".
            var checkboxlist = children.OfType<CheckBoxDto>().Where(cb => !string.IsNullOrEmpty(cb.GetLabelIfChecked())).ToList().OrderBy(cb => cb.label).ToList();

            System.Boolean first = true;
            foreach (var checkbox in checkboxlist)
            {
                sb.Append(first ? checkbox.label : ", " + checkbox.label);
                first = false;
            }

            return sb.ToString();
        }

        private string CreateTextForRadioButton()
        {
            // Takes the first radio button whose value is true; its ToString returns its label, so
            // the result is that label, or empty when no button is selected.
            var selectedChild = children.OfType<RadioButtonDto>().FirstOrDefault(trb => trb.value);
            if (selectedChild == null)
            {
                return string.Empty;
            }
            else
            {
                return selectedChild.ToString();
            }
        }
    }
}
