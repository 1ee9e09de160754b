using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    /// <summary>
    /// Dto to bring back control information for a radio button control in a FormattingModelDTO form
    /// </summary>
    public class RadioButtonDto : IFormattingModelDto
    {
        /// <summary>
        /// Control Id
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// True = checked
        /// False = not checked 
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

        /// <summary>
        /// We can't pass controlName because this is an irregular control, please add it in manually
        /// </summary>
        public XElement ToXElement()
        {
            var result = new XElement(ControlTypes.RadioButton);
            result.SetAttributeValue("Name", name ?? "");
            // The bool is written as "true" or "false".
            result.SetAttributeValue("Value", value);
            result.SetAttributeValue("Label", label ?? "");

            return result;
        }

        /// <summary>
        /// Returns the label only when checked. A checked button with a null label still yields
        /// null.
        /// </summary>
        public string GetLabelIfChecked()
        {
            if (!value)
            {
                return string.Empty;
            }
            else
            {
                return label;
            }
        }
    }
}
