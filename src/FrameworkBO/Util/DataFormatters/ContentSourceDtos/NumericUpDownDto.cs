using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using System;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    /// <summary>
    /// Dto to bring back control information for NumericUpDown controls in a FormattingModelDTO form
    /// </summary>
    public class NumericUpDownDto : IFormattingModelDto
    {
        /// <summary>
        /// Name of control
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// value of control
        /// </summary>
        public Int32 value { get; set; }

        /// <summary>
        /// The string form is the XML element, not the bare number.
        /// </summary>
        public override string ToString()
        {
            return ToXElement().ToString();
        }
        /// <summary>
        /// We can't pass controlName because this is an irregular control, please add it in manually
        /// </summary>
        public XElement ToXElement()
        {
            var result = new XElement("NumericUpDown");
            result.SetAttributeValue("Name", name ?? "");
            // The value is an int, so an unset control writes "0" rather than omitting the
            // attribute.
            result.SetAttributeValue("Value", value);

            return result;
        }
    
    }
}
