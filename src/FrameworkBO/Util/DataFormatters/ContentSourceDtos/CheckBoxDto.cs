using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    /// <summary>
    /// Dto to bring back control information for a check box control in a FormattingModelDTO form
    /// </summary>
    public class CheckBoxDto : IFormattingModelDto
    {
        /// <summary>
        /// Control Id
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// True = checked
        /// </summary>
        public bool value { get; set; }

        public string label { get; set; }

        /// <summary>
        /// The display text is the label when checked and empty when unchecked.
        /// </summary>
        public override string ToString()
        {
            return GetLabelIfChecked();
        }

        public XElement ToXElement()
        {
            var result = new XElement(ControlTypes.CheckBox);
            result.SetAttributeValue("Name", name ?? "");
            result.SetAttributeValue("Value", value);
            result.SetAttributeValue("Label", label ?? "");

            return result;
        }

        /// <summary>
        /// The label when checked, else an empty string.
        /// </summary>
        public string GetLabelIfChecked()
        {
            return value ? label : string.Empty;
        }
    }
}
