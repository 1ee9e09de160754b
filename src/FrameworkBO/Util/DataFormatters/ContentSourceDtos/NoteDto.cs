using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    /// <summary>
    /// Dto to bring back control information for multiline textbox controls in a FormattingModelDTO form
    /// </summary>
    public class NoteDto : IFormattingModelDto
    {
        /// <summary>
        /// Text control Id
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Text control text value
        /// </summary>
        public string value { get; set; }

        public string label { get; set; }

        /// <summary>
        /// Unlike the display text of the other controls, this returns the serialized XML element.
        /// </summary>
        public override string ToString()
        {
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XElement xmlNote = new XElement("Note");
            xmlNote.SetAttributeValue("Name", name ?? "");
            xmlNote.SetAttributeValue("Value", value ?? "");
            xmlNote.SetAttributeValue("Label", label ?? "");

            return xmlNote;
        }
    }
}
