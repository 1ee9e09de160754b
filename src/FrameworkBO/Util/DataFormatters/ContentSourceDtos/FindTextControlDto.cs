using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using System;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    /// <summary>
    /// Dto to bring back control information for textbox controls in a FormattingModelDTO form
    /// </summary>
    public class FindTextControlDto : IFormattingModelDto
    {
        /// <summary>
        /// Control name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Control Id
        /// </summary>
        public Guid guid { get; set; }

        public string value { get; set; }

        /// <summary>
        /// Control tag
        /// </summary>
        public string tag { get; set; }

        public int foreignKeyIndex { get; set; } = 0;

        public Guid findTableUid { get; set; }

        public string externalId { get; set; }
        public string label { get; set; }

        public override string ToString()
        {
            // The string form is the serialized XML element, not display text.
            return ToXElement().ToString();
        }

        /// <summary>
        /// We can't pass controlName because this is an irregular control, please add it in manually
        /// </summary>
        public XElement ToXElement()
        {
            // Every attribute is always written, and null strings become empty, so readers can
            // rely on the attribute being present.
            var result = new XElement("FindTextControl");
            result.SetAttributeValue("Name", name ?? "");
            // An unset Guid is written as the all-zero Guid string rather than being omitted.
            result.SetAttributeValue("Guid", guid.ToString());
            result.SetAttributeValue("Value", value ?? "");
            result.SetAttributeValue("Tag", tag ?? "");
            result.SetAttributeValue("ForeignKeyIndex", foreignKeyIndex);
            result.SetAttributeValue("FindTableUid", findTableUid.ToString());
            result.SetAttributeValue("ExternalId", externalId ?? "");
            result.SetAttributeValue("Label", label ?? "");

            return result;
        }
    }
}
