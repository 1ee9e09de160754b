using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using System;
using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    /// <summary>
    /// Dto to bring back control information for Control Procedures in a FormattingModelDTO form
    /// </summary>
    public class ControlProcedureUnitsDto : IFormattingModelDto
    {
        /// <summary>
        /// unique name/id for group of controls
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Type of units, Units = Units and MInutes = Minutes
        /// </summary>
        public UnitTypes unitType { get; set; }

        public enum UnitTypes
        {
            NotVisible = 1,
            Units = 2,
            Minutes = 3
        }

        /// <summary>
        /// optional label checkbox
        /// </summary>
        public CheckBoxDto CheckboxDto { get; set; }

        /// <summary>
        /// Control to display Units, Mins, or Not Visible depending on choice
        /// </summary>
        public FindTextControlDto FindTextControlDto { get; set; }

        /// <summary>
        /// numeric amount of Units or Mins to display
        /// </summary>
        public NumericUpDownDto NumericUpDownDto { get; set; }

        /// <summary>
        /// optional note
        /// </summary>
        public NoteDto NoteDto { get; set; }

        /// <summary>
        /// Builds the display text from the optional find-text value, the unit amount and a
        /// bracketed note. For example, value "Knee", 3 units and note "left" give "Knee 3 Units
        /// (left)". NumericUpDownDto must be set whenever unitType is not NotVisible, because its
        /// value is read without a null check.
        /// </summary>
        public override string ToString()
        {
            // Each part ends in a trailing space so the parts join without extra separators. Empty
            // parts contribute nothing.
            string outputString = (FindTextControlDto != null && !string.IsNullOrEmpty(FindTextControlDto.value) ? FindTextControlDto.value + " " : string.Empty) +
                                   (unitType != UnitTypes.NotVisible ? NumericUpDownDto.value.ToString() + " " + unitType.ToString() + " " : string.Empty) + //if UnitType = NotVisible this will be blank
                                   (NoteDto == null || string.IsNullOrEmpty(NoteDto.value) ? string.Empty : "(" + NoteDto.value + ")");

            return outputString;
        }

        /// <summary>
        /// We can't pass controlName because this is an irregular control, please add it in manually
        /// </summary>
        public XElement ToXElement()
        {
            // The control name is not written here, so the caller adds it to the returned element.
            var result = new XElement("ControlProcedureUnits");
            // A null name becomes an empty attribute, so the attribute is always present.
            result.SetAttributeValue("Name", name ?? string.Empty);
            // This writes the enum name (NotVisible, Units or Minutes), not its number.
            result.SetAttributeValue("Units", unitType.ToString());

            // Child order here is the element order in the output XML. Null children are left out.
            ContentSourceUtil.AddXElementIfNotNull(ref result, CheckboxDto);
            ContentSourceUtil.AddXElementIfNotNull(ref result, FindTextControlDto);
            ContentSourceUtil.AddXElementIfNotNull(ref result, NumericUpDownDto);
            ContentSourceUtil.AddXElementIfNotNull(ref result, NoteDto);

            return result;
        }
    }
}
