using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using Framework;
using FrameworkBO.Util.DataFormatters.ContentSourceFormatters.FormatterDtos;
using FrameworkBO.Util.DataFormatters.ContentSourceDtos.TableDtos;

namespace FrameworkBO.Util.DataFormatters.ContentSourceFormatters
{
    /// <summary>
    /// Base class for creating a proper xml output for printing and display within documents
    /// Provides proper formatting function that will be used by all derived classes
    /// </summary>
    public abstract class ContentSourceFormatterBase
    {
        protected string _prefix;
        /// <summary>
        /// The shared writer that every Format method appends to. Elements must be opened and
        /// closed in nested order on it.
        /// </summary>
        protected XmlTextWriter _writer;

        protected ContentSourceFormatterBase(FormatterInfoDto formatterInfoDto)
        {
            _prefix = formatterInfoDto.prefix;
            _writer = formatterInfoDto.writer;
        }

        #region Constants

        /// <summary>
        /// Literal tag text. Written through WriteString, it is escaped like any other text.
        /// </summary>
        public const string tableSeparator = "<tab/>";

        /// <summary>
        /// IMPORTANT NOTE, This value can not be changed as it is tied to the MASTER_CONTENT_SOURCE XMl
        /// </summary>
        public const string newlineInXml = "<newline/>";

        /// <summary>
        /// IMPORTANT NOTE, This value can not be changed as it is tied to the MASTER_CONTENT_SOURCE dynamicIDXML column
        /// </summary>
        public static readonly string DynamicId = "DynamicId";

        /// <summary>
        /// IMPORTANT NOTE, This value can not be changed as it is tied to the MASTER_CONTENT_SOURCE dynamicIDXML column
        /// </summary>
        public static readonly string AdditionalAttributes = "AdditionalAttributes";

        protected const string dateFormatNumbers = "MM/dd/yyyy";
        /// <summary>
        /// Uses hh with tt, so times are 12-hour with an AM or PM marker.
        /// </summary>
        protected const string dateFormatNumbersTime = "MM/dd/yyyy hh:mm tt";

        protected const string bold = "Bold";
        protected const string underline = "Underline";
        protected const string italic = "Italic";
        protected const string strikeout = "Strikeout";

        protected const string boldStart = "<Bold>";
        protected const string boldEnd = "</Bold>";

        protected const string underlineStart = "<Underline>";
        protected const string underlineEnd = "</Underline>";

        protected const string italicStart = "<Italic>";
        protected const string italicEnd = "</Italic>";

        protected const string tabSpace = "    ";

        protected const string tableName = "Name";
        protected const string tableWidth = "Width";
        protected const string tableWidthValue = "15";

        /// <summary>
        /// The column count used to split wide rows in FormatFirstColumnDataType.
        /// </summary>
        public readonly int numberOfColumnsShown = 5;

        #endregion

        #region Utility Functions

        /// <summary>
        /// name must not be null.
        /// </summary>
        protected string MakeValidXMLNameRemoveSpaces(string name)
        {
            return MakeValidXMLName(name.Replace(" ", string.Empty));
        }

        /// <summary>
        /// Every character that is not a letter or digit becomes "_", including hyphens and
        /// periods. For example, "Blood-Pressure 1" gives "Blood_Pressure_1".
        /// </summary>
        protected string MakeValidXMLName(string name)
        {
            // Element names must follow these rules:
            // • Element names are case-sensitive
            // • Element names must start with a letter or underscore
            // • Element names cannot start with the letters xml(or XML, or Xml, etc)
            // • Element names can contain letters, digits, hyphens, underscores, and
            // periods
            // • Element names cannot contain spaces
            StringBuilder newName = new StringBuilder(name);
            for (int i = 0; i < newName.Length; i++)
            {
                if (!Char.IsLetterOrDigit(newName[i]))
                {
                    newName[i] = '_';
                }
            }

            return Capitalize(newName.ToString());
        }

        /// <summary>
        /// Strings shorter than two characters are returned unchanged, so a single letter is not
        /// uppercased.
        /// </summary>
        protected string Capitalize(string input)
        {
            //Check for null or no difference to input
            if (input == null || input.Length < 2) { return input; }

            return input.Substring(0, 1).ToUpper() + input.Substring(1, input.Length - 1);
        }

        #endregion

        #region Format Functions


        protected void FormatElementNoPrefix(string elementName, string elementValue, List<KeyValuePair<String, String>> attributes)
        {
            FormatElementWithAttributes(elementName, elementValue, attributes, false);
        }

        protected void FormatElementNoPrefix(string elementName, string elementValue)
        {
            FormatElement(elementName, elementValue, false, false);
        }

        /// <summary>
        /// When List type is given it will just create a list
        /// </summary>
        /// <param name="items"></param>
        protected void FormatElementList(IList items)
        {
            FormatElementList(string.Empty, items, null, false);
        }


        /// <summary>
        /// An empty or null value writes nothing, not even an empty element.
        /// </summary>
        protected void FormatElement(string elementName, string elementValue, bool encoded, bool includePrefix)
        {
            if (string.IsNullOrEmpty(elementValue))
            {
                return;
            }

            if (includePrefix)
            {
                _writer.WriteStartElement(_prefix + elementName);
            }
            else
            {
                _writer.WriteStartElement(elementName);
            }

            if (encoded)
            {
                _writer.WriteAttributeString("Encoded", "true");
            }

            _writer.WriteString(elementValue);
            _writer.WriteEndElement();
        }

        // atributes should be a List of KeyValuePairs representing any attributes being used
        protected void FormatElementWithAttributes(string elementName, string elementValue, List<KeyValuePair<String, String>> attributes, bool includePrefix)
        {
            if (attributes == null || attributes.Count == 0)
            {
                if (string.IsNullOrEmpty(elementValue))
                {
                    return;
                }
            }

            _writer.WriteStartElement((includePrefix ? _prefix : string.Empty) + elementName);

            if (attributes != null)
            {
                foreach (var item in attributes)
                {
                    _writer.WriteAttributeString(item.Key, item.Value);
                }
            }

            if (!string.IsNullOrEmpty(elementValue))
            {
                _writer.WriteString(elementValue);
            }

            _writer.WriteEndElement();
        }

        /// <summary>
        /// attributes is a flat list of alternating name and value. For example, {"A","1","B","2"}
        /// writes A="1" and B="2". An unpaired last name is dropped. Empty or null items write
        /// nothing.
        /// </summary>
        protected void FormatElementList(string elementName, IList items, List<string> attributes, bool createElement)
        {
            if (items == null || items.Count < 1)
            {
                return;
            }

            if (createElement)
            {
                _writer.WriteStartElement(_prefix + elementName);
            }

            bool first = true;
            string tempAttribute = "";

            if (attributes != null)
            {
                foreach (string attribute in attributes)
                {
                    if (first)
                    {
                        first = false;
                        tempAttribute = attribute;
                    }
                    else
                    {
                        first = true;
                        _writer.WriteAttributeString(tempAttribute, attribute);
                    }
                }
            }

            if (createElement)
            {
                // The Type="List" marker is written only on the wrapping element.
                _writer.WriteAttributeString("Type", "List");
            }

            _writer.WriteStartElement("List");

            // Empty item strings produce no Item element.
            foreach (var item in items)
            {
                FormatElementNoPrefix("Item", item.ToString());
            }

            if (createElement)
            {
                _writer.WriteEndElement();
            }
            _writer.WriteEndElement();
        }

        #region Formatting Helper Methods

        protected string Bold(string s)
        {
            return boldStart + s + boldEnd;
        }

        protected string Italics(string s)
        {
            return italicStart + s + italicEnd;
        }

        protected string Underline(string s)
        {
            return underlineStart + s + underlineEnd;
        }


        #endregion

        #endregion
        #region Tables

        /// <summary>
        /// Header cells come first, then rows. Each cell carries its own ColSpan and Format
        /// attributes.
        /// </summary>
        protected void FormatTable(CSF_TableDto table)
        {
            _writer.WriteStartElement("Table");
            _writer.WriteAttributeString("Custom", "" + true);
            _writer.WriteAttributeString("ShowBorder", "" + table.Options.ShowBorder);
            _writer.WriteAttributeString("ShowHeader", "" + table.Options.ShowHeader);
            _writer.WriteAttributeString("Columns", "" + table.Options.Columns);

            List<KeyValuePair<String, String>> attributes = new List<KeyValuePair<String, String>>();
            // The shared attributes list is cleared after each cell so attributes do not carry
            // over to the next cell.
            table.Header.Columns.ForEach(cell =>
            {
                AddNameWidthTableHeaders(attributes, cell.Value);
                FormatTableCellAttributes(cell, attributes);

                // Header elements carry only attributes. The cell value goes into the Name
                // attribute.
                FormatElementNoPrefix("Header", "", attributes);
                attributes.Clear();
            });


            table.Rows.ForEach(row =>
            {
                _writer.WriteStartElement("Row");

                row.Columns.ForEach(cell =>
                {
                    //All columns already have matching widths based on the header columns being added above so we don't need to add widths here
                    FormatTableCellAttributes(cell, attributes);
                    // Empty cell values still produce a Column element because the ColSpan
                    // attribute is always present.
                    FormatElementNoPrefix("Column", cell.Value, attributes);
                    attributes.Clear();
                });

                _writer.WriteEndElement();
            });

            _writer.WriteEndElement();
        }

        protected void FormatTableCellAttributes(CSF_CellDto cell, List<KeyValuePair<String, String>> attributes)
        {
            // Format is written even when no flags are set, as an empty string. Flags are
            // comma-joined, for example "Bold,Italic".
            attributes.Add(new KeyValuePair<String, String>("ColSpan", "" + cell.ColSpan));

            List<string> formatList = new List<string>();
            if (cell.Format.Bold)
            {
                formatList.Add(ContentSourceFormatterBase.bold);
            }

            if (cell.Format.Underline)
            {
                formatList.Add(ContentSourceFormatterBase.underline);
            }

            if (cell.Format.Italic)
            {
                formatList.Add(ContentSourceFormatterBase.italic);
            }

            if (cell.Format.Strikeout)
            {
                formatList.Add(ContentSourceFormatterBase.strikeout);
            }

            attributes.Add(new KeyValuePair<String, String>("Format", string.Join(",", formatList.ToArray())));
        }

        #endregion

        #region Table Utility

        /// <summary>
        /// Applies table header logic
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="nameValue"></param>
        /// <param name="widthValue">uses constant string if no value is given, could make this a value in the future somehow</param>
        protected void AddNameWidthTableHeaders(List<KeyValuePair<String, String>> attributes, string nameValue, string widthValue = ContentSourceFormatterBase.tableWidthValue)
        {
            attributes.AddRange(CreateNameWidthTableHeaders(nameValue, widthValue));
        }

        protected List<KeyValuePair<string, string>> CreateNameWidthTableHeaders(string nameValue, string widthValue = ContentSourceFormatterBase.tableWidthValue)
        {
            List<KeyValuePair<string, string>> nameWidthHeaders = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(tableName, nameValue),
                new KeyValuePair<string, string>(tableWidth, widthValue)
            };

            return nameWidthHeaders;
        }

        //If is 5 column table (which is most common), we fill in first column with firstcolumn data until it reaches 5 columns.
        protected List<List<string>> FormatFirstColumnDataType(List<List<string>> rows)
        {
            if (rows == null || !rows.Any())
                return rows;

            int offset = numberOfColumnsShown - 1;
            if (offset < 1) { return rows; }

            rows.ForEach(row =>
            {
                int i = numberOfColumnsShown;
                List<int> spots = new List<int>();
                // The insert positions come from the original row length, spaced by the offset.
                while (i < row.Count)
                {

                    spots.Add(i);
                    i += offset;
                }
                // Inserting from the highest index first keeps the lower positions valid after
                // each insert.
                spots.Reverse();
                spots.ForEach(spot =>
                {
                    row.Insert(spot, row[0]);
                });
            });

            return rows;
        }

        /// <summary>
        /// Every entry, including the last, is followed by the newline marker. For example,
        /// {"a","b"} gives "a&lt;newline/&gt;b&lt;newline/&gt;".
        /// </summary>
        protected string NewLineSeparatedList(List<string> stringSet)
        {
            StringBuilder sb = new StringBuilder("");
            foreach (string str in stringSet)
            {
                sb.Append(str + newlineInXml);
            }
            return sb.ToString();
        }
        #endregion
    }
}
