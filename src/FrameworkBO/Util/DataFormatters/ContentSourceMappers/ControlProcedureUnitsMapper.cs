/*
 * Turns the saved XML of a procedure-units control back into a ControlProcedureUnitsDto, with
 * child DTOs for whichever CheckBox, FindTextControl, NumericUpDown and Note elements it holds.
 * Map parses the text, finds the control element, settles the unit type, then reads each child. A
 * missing child leaves its DTO unset, except the numeric one when units are shown. The private
 * helpers turn attribute text into bools, Guids and ints, falling back to false, Guid.Empty and 0
 * when the text is absent or does not parse.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using FrameworkBO.Util.DataFormatters.ContentSourceDtos;

namespace FrameworkBO.Util.DataFormatters.ContentSourceMappers
{
    /// <summary>
    /// Reads a procedure-units control of a designer form from its saved data, the form of
    /// ControlProcedureUnitsDto.ToXElement:
    /// &lt;Ctl&gt;&lt;ControlProcedureUnits Name=".." Units="Units"&gt;&lt;CheckBox/&gt;&lt;FindTextControl/&gt;&lt;NumericUpDown/&gt;&lt;Note/&gt;&lt;/ControlProcedureUnits&gt;&lt;/Ctl&gt;.
    /// </summary>
    public static class ControlProcedureUnitsMapper
    {
        /// <summary>
        /// The DTO of the saved control data (outerXml). Its name is the last part of name (a
        /// control name or an xpath ending in one). The unit type comes from the saved Units
        /// attribute, else from the layout's UnitType property, else NotVisible; with units shown
        /// the amount is 0 when none was saved. Data that is not XML gives a DTO with the name only.
        /// </summary>
        public static ControlProcedureUnitsDto Map(string outerXml, string name, XmlElement formData)
        {
            // The name keeps only what follows the last slash, so "Form/Panel/Units1" gives
            // "Units1". A name with no slash is kept whole, since LastIndexOf returns -1 and the
            // substring then starts at 0.
            ControlProcedureUnitsDto dto = new ControlProcedureUnitsDto
            {
                name = name == null ? null : name.Substring(name.LastIndexOf('/') + 1),
                unitType = ControlProcedureUnitsDto.UnitTypes.NotVisible
            };

            XElement root;
            try
            {
                // Null data becomes an empty string, which fails to parse and so lands in the
                // catch below.
                root = XElement.Parse(outerXml ?? string.Empty);
            }
            catch (XmlException)
            {
                return dto;
            }
            // The root itself if it is the control, else its first ControlProcedureUnits
            // descendant. If neither matches, the root is read as the control anyway.
            XElement control = root.Name.LocalName == "ControlProcedureUnits"
                ? root
                : root.Descendants("ControlProcedureUnits").FirstOrDefault() ?? root;

            // The layout is consulted only when the attribute is absent. An empty Units attribute
            // is not null, so it skips the layout and then fails to parse.
            string units = (string)control.Attribute("Units") ?? LayoutProperty(formData, "UnitType");
            ControlProcedureUnitsDto.UnitTypes unitType;
            // The match ignores case and surrounding spaces. IsDefined rejects numeric text such
            // as "99", which TryParse accepts even though it names no member.
            if (units != null && Enum.TryParse(units.Trim(), true, out unitType) && Enum.IsDefined(typeof(ControlProcedureUnitsDto.UnitTypes), unitType))
            {
                dto.unitType = unitType;
            }

            XElement checkBox = control.Element("CheckBox");
            if (checkBox != null)
            {
                // The box counts as checked if either Value or Checked reads "true" in any case,
                // so both the saved Value form and a Checked form load.
                dto.CheckboxDto = new CheckBoxDto
                {
                    name = (string)checkBox.Attribute("Name"),
                    value = Flag((string)checkBox.Attribute("Value")) || Flag((string)checkBox.Attribute("Checked")),
                    label = (string)checkBox.Attribute("Label")
                };
            }

            XElement findText = control.Element("FindTextControl");
            if (findText != null)
            {
                dto.FindTextControlDto = new FindTextControlDto
                {
                    name = (string)findText.Attribute("Name"),
                    guid = Uid((string)findText.Attribute("Guid")),
                    value = (string)findText.Attribute("Value"),
                    tag = (string)findText.Attribute("Tag"),
                    foreignKeyIndex = Number((string)findText.Attribute("ForeignKeyIndex")),
                    findTableUid = Uid((string)findText.Attribute("FindTableUid")),
                    externalId = (string)findText.Attribute("ExternalId"),
                    label = (string)findText.Attribute("Label")
                };
            }

            XElement numeric = control.Element("NumericUpDown");
            if (numeric != null)
            {
                dto.NumericUpDownDto = new NumericUpDownDto
                {
                    name = (string)numeric.Attribute("Name"),
                    value = Number((string)numeric.Attribute("Value"))
                };
            }
            else if (dto.unitType != ControlProcedureUnitsDto.UnitTypes.NotVisible)
            {
                // With units shown but no saved numeric element, a numeric DTO is still made under
                // the control's own name, and its value is left at its default.
                dto.NumericUpDownDto = new NumericUpDownDto { name = dto.name };
            }

            XElement note = control.Element("Note");
            if (note != null)
            {
                dto.NoteDto = new NoteDto
                {
                    name = (string)note.Attribute("Name"),
                    value = (string)note.Attribute("Value"),
                    label = (string)note.Attribute("Label")
                };
            }
            return dto;
        }

        /// <summary>
        /// Only direct children of formData are searched, and the first Property element whose name
        /// attribute matches wins.
        /// </summary>
        private static string LayoutProperty(XmlElement formData, string name)
        {
            if (formData == null)
            {
                return null;
            }
            foreach (XmlNode child in formData.ChildNodes)
            {
                if (child is XmlElement property && property.LocalName == "Property" && property.GetAttribute("name") == name)
                {
                    return property.InnerText;
                }
            }
            return null;
        }

        private static bool Flag(string text)
        {
            return text != null && text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static Guid Uid(string text)
        {
            Guid uid;
            return Guid.TryParse(text, out uid) ? uid : Guid.Empty;
        }

        private static int Number(string text)
        {
            decimal number;
            // The text is read as an invariant-culture decimal and then truncated, so "1,000"
            // gives 1000 and "12.7" gives 12.
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
        }
    }
}
