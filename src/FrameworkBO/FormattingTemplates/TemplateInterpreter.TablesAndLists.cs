namespace FrameworkBO.FormattingTemplates
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.XPath;
	using System.Windows.Forms;
	using global::ApplicationServer.Interfaces;
	using cyviRix.Framework;
	using cyviRix.Framework.Xml;
	using TXTextControl;
	using static TXTextControlUtil;

	public partial class TemplateInterpreter
	{
		private int InsertTables(ITextControl textControl, XElement[] tables, TXTextControl.TextField field)
		{
			// GetItem below finds the new table again by this ID.
			int tableID = field.ID + tableIdOffset;
			int numTables = 0;
			int maxCols = 0;
			List<XElement> validTables = new List<XElement>();

			// iterate through all the tables and get the total rows needed for the new table in textControl
			foreach (XElement xTable in tables)
			{
				XElement[] headers = xTable.Elements("Header").ToArray();
				IEnumerable<XElement> rows = xTable.Elements("Row");
				int numHeaders = headers.Count();
				int numRows = rows.Count();

				// don't generate tables where there are no columns or rows defined
				if (numHeaders > 0 && numRows > 0)
				{
					// add all valid tables to a list
					validTables.Add(xTable);
					numTables += numRows;

					if (maxCols < numHeaders)
					{
						// use the table with the most columns to size the new table in textControl
						maxCols = numHeaders;
					}
				}
			}

			// Below, the table gets one row per data row, one header row per table and one blank
			// row between tables, so two tables with 3 and 2 rows need 5 + 2 + 1 = 8 rows.
			if (validTables.Count == 0)
				return 0;

			// when multiple tables are used within the same section, there are headers added for each section
			// so there needs to be additional room for those headers
			numTables += (validTables.Count + (validTables.Count - 1));

			// need to set the input position to the field start or the table will not be positioned correctly
			textControl.InputPosition = new InputPosition(field.Start);

			if (field.Name.Contains("PreceedText="))
			{
				InsertBorderText(BorderTextType.Preceed, new TXTextControlUtil.FieldInfo(field), textControl);
			}

			if (field.Name.Contains("SucceedText="))
			{
				InsertBorderText(BorderTextType.Succeed, new TXTextControlUtil.FieldInfo(field), textControl);
			}

			// need to clears the text in the field since the data will be inserted inside the table
			// that will replace the fld text
			field.Text = string.Empty;
			// Positioned again after the border text and the cleared field, so the table starts at
			// the field's current start.
			textControl.InputPosition = new InputPosition(field.Start);

			// creates a new table with the specified number of rows and columns in the textControl
			if (!textControl.Tables.Add(numTables, maxCols, tableID))
			{
				//not successful, exit
				return 0;
			}

			// retrieve a reference to the new table
			Table newTable = textControl.Tables.GetItem(tableID);
			if (newTable == null)
			{
				return 0;
			}

			// increment the last table id to ensure it is unique as the next table is created
			lastTableID++;

			// set the starting row for data to 1
			int rowCursor = 1;

			// iterate through multi-tables
			foreach (XElement xTable in validTables)
			{
				// retrieve the header nodes from the original table
				XElement[] headers = xTable.Elements("Header").ToArray();

				// retrieve the row nodes from the original table
				IEnumerable<XElement> rows = xTable.Elements("Row");

				// check for a value on the "UseHeaderWidths" attribute indicating headers have a default width
				bool useWidths = xTable.Attribute("UseHeaderWidths")?.Value.ToLower() == "true";

				// calculate default width as 90% of the first column width
				int colWidth = (int)(newTable.Columns.GetItem(1).Width * .9);

				// colWidth is read from column 1 on every pass, so once a table has set that
				// column, the next table's default is 90% of it. For example, 2000 becomes 1800.
				if (useWidths)
				{
					// if headers have a specified width, set the width on each respective table column accordingly
					for (int c = 1; c <= headers.Length; c++)
					{
						XElement headerElem = headers[c - 1];
						XAttribute attrWidth = headerElem.Attribute("Width");
						// With UseHeaderWidths true, every Header needs an integer Width. A
						// missing or non-numeric value throws.
						colWidth = int.Parse(attrWidth.Value);
						// Only the first headers.Length columns are sized here. Extra columns of
						// the shared table keep their current width.
						newTable.Columns.GetItem(c).Width = colWidth;
					}
				}
				else
				{
					// if no widths are specified in the xml, set the default width on each respective column
					for (int c = 1; c <= headers.Length; c++)
					{
						newTable.Columns.GetItem(c).Width = colWidth;
					}
				}

				// start at the first column for the header information
				int colCursor = 1;

				// iterate through the header nodes
				foreach (XElement header in headers)
				{
					// headers are specified as LocalName under the "Header" xml node
					//   <Table>
					//     <Header Name="agency" Width="2000" />
					//     <Header Name="street" Width="5000" />
					//     <Header Name="city" Width="2000" />
					//     <Header Name="state" Width="1000" />
					//     <Header Name="zipcode" Width="1400" />
					if (header.HasAttributes)
					{
						// retrieve the name attribute which is the name of the column in the native data set
						XAttribute attrName = header.Attribute("Name");

						// set the text of the header cell
						if (attrName != null)
						{
							// A Header without attributes leaves its cell blank and uncolored, but
							// it still takes a column.
							newTable.Cells.GetItem(rowCursor, colCursor).Text = attrName.Value;
						}

						// assign the header row color
						newTable.Cells.GetItem(rowCursor, colCursor).CellFormat.BackColor = Color.LightGray;
					}

					// increment the column counter
					colCursor++;
				}

				// incremement the rowCursor to the next row
				rowCursor++;

				// iterate through the data node rows
				foreach (XElement row in rows)
				{
					// insert the data rows with column formatting
					IEnumerable<XElement> columns = row.Elements("Column");

					if (columns != null)
					{
						// insert values into the cells
						colCursor = 1;

						foreach (XElement column in columns)
						{

							// Values past this table's header count are dropped, even when the
							// shared table is wider.
							if (colCursor > headers.Length)
							{
								break;
							}

							// retreive the cell in textControl where the data node value will be inserted
							TableCell cell = newTable.Cells.GetItem(rowCursor, colCursor);

							// assign the desired values
							SetTableCell(cell, column.Value, 1, tableBorder);

							// increment the column cursor to the next column
							colCursor++;
						}
					}

					// increment the data row cursor to the next row
					rowCursor++;
				}

				// increment row cursor at the end of each group to leave an empty row between groups
				rowCursor++;
			}

			// return the number of valid tables
			return validTables.Count;
		}

		/// <summary>
		/// Formats a table cell based on the passed in arguments
		/// </summary>
		/// <param name="cell">table cell</param>
		/// <param name="text">text for table cell</param>
		/// <param name="borderWidth">width of table cell border</param>
		/// <param name="borderColor">color of table cell border</param>
		private void SetTableCell(TableCell cell, string text, int borderWidth, System.Drawing.Color borderColor)
		{
			// assign the desired values
			cell.Text = text;
			cell.CellFormat.LeftBorderWidth = borderWidth;
			cell.CellFormat.LeftBorderColor = borderColor;
			cell.CellFormat.RightBorderWidth = borderWidth;
			cell.CellFormat.RightBorderColor = borderColor;
			cell.CellFormat.TopBorderWidth = borderWidth;
			cell.CellFormat.TopBorderColor = borderColor;
			cell.CellFormat.BottomBorderWidth = borderWidth;
			cell.CellFormat.BottomBorderColor = borderColor;
		}

		private void InsertList(XElement node, ITextControl textControl, TXTextControl.TextField field)
		{
			if (!node.HasElements) return;
			XElement valuesCont = node.Element("List");

			// Only the first List supplies values. More than one List switches to the
			// one-line-per-List layout below.
			IEnumerable<XElement> textSources = node.Elements("List");
			// A FormattedList marked Format="xml" takes precedence over the first FormattedList.
			XElement format = node.XPathSelectElement("FormattedList[@Format='xml']");
			if (format == null)
				format = node.Element("FormattedList");

			IEnumerable<XElement> values = null;
			if (valuesCont != null && valuesCont.HasElements)
				values = valuesCont.Elements();

			bool useFormat = field.Name.Contains(@"Layout=""List""");

			FieldInfo info = new FieldInfo(field);

			string text = XUtil.GetAttributeValue(info.Parameters, "PreceedText");
			// Preceding text is added only when something will be shown: formatted content is in
			// use, or the first List has a non-empty value.
			if (string.IsNullOrEmpty(text) == false && ((useFormat && format != null) || (values != null && values.Where(p => !string.IsNullOrEmpty(p.Value)).Count() > 0)))
				InsertBorderText(BorderTextType.Preceed, info, textControl);

			if (useFormat && format != null)
			{
				// The xml format returns here, so this method adds no succeeding text for it.
				if (XUtil.GetAttributeValue(format, "Format") == "xml")
				{
					InsertBulletList(textControl, field, format);
					return;
				}
				else
				{
					// One trailing newline is dropped, but a lone "\n" is kept, so "a\n" becomes
					// "a" while "\n" stays.
					if (format.Value.EndsWith("\n") && format.Value.Length > 1)
						SetFieldText(textControl, field, format.Value.Substring(0, format.Value.Length - 1));
					else
						SetFieldText(textControl, field, format.Value);
				}
			}
			else if (textSources.Count() > 1)
			{
				// Each List with child elements becomes one line of its Item values joined by ";
				// ", and the result ends with a newline.
				StringBuilder sb = new StringBuilder();
				foreach (XElement cont in textSources)
				{
					if (cont.HasElements)
					{
						bool addText = false;
						foreach (XElement val in cont.Elements())
						{
							// Only elements whose local name ends in "Item" are taken, and other
							// children are skipped.
							if (val.Name.LocalName.EndsWith("Item"))
							{
								if (addText)
									sb.Append("; ");
								else
									addText = true;
								sb.Append(val.Value);
							}
						}
						sb.Append("\n");
					}
				}
				SetFieldText(textControl, field, sb.ToString());
			}
			else if (values != null)
			{
				StringBuilder sb = new StringBuilder();

				bool addText = false;
				foreach (XElement val in values)
				{
					if (val.Name.LocalName.EndsWith("Item"))
					{
						if (addText)
						{
							// With Layout="List" items go on separate lines. Otherwise "A" and "B"
							// become "A; B".
							if (useFormat)
								sb.Append("\n");
							else
								sb.Append("; ");
						}
						else
							addText = true;
						sb.Append(val.Value);
					}
				}
				SetFieldText(textControl, field, sb.ToString());
			}

			// Unlike the preceding text, this runs on every path that reaches here, even when no
			// values were written.
			InsertBorderText(BorderTextType.Succeed, info, textControl);
		}

		private void InsertBulletList(ITextControl textControl, TXTextControl.TextField field, XElement edata)
		{
			FieldInfo info = new FieldInfo(field);
			// Defaults are no blank lines, an empty Color and MaxLevel 0. With MaxLevel 0, every
			// top-level item is written flat.
			bool lineBetween = XUtil.GetAttributeValue<bool>(info.Parameters, "LineBetween", false);
			System.Drawing.Color bulletColor = XUtil.GetAttributeValue<Color>(info.Parameters, "Color", new Color());
			int maxLevel = XUtil.GetAttributeValue<int>(info.Parameters, "MaxLevel", 0);

			// The field's last character is removed before the list is inserted at the field's
			// end.
			textControl.Selection = new Selection(field.Start + field.Length - 1, 0);
			textControl.Selection.Text = "";
			int cursPos = field.Start + field.Length;
			// Levels below the top use the color at the selection when the list starts.
			InsertBulletList(textControl, ref cursPos, edata, 0, maxLevel, lineBetween, bulletColor, textControl.Selection.ForeColor);
		}

		private void InsertBulletList(ITextControl textControl, ref int pos, XElement eParent, int level, int maxLevel, bool lineBetween, Color level0Color, Color defaultColor)
		{
			if (!eParent.HasElements) return;

			ParagraphFormat parsF = new ParagraphFormat();
			// Each level indents 200 more, so level 2 gets a left indent of 500 and a hanging
			// indent of 700.
			parsF.LeftIndent = 100 + (200 * level);
			parsF.HangingIndent = parsF.LeftIndent + 200;

			foreach (XElement elem in eParent.Elements())
			{
				textControl.Select(pos, 0);
				textControl.Selection.ParagraphFormat = parsF;
				if (level == 0)
					textControl.Selection.ForeColor = level0Color;
				else
					textControl.Selection.ForeColor = defaultColor;
				// Every element needs a child node. The string form of its first node becomes the
				// item text, and it is written even at MaxLevel, ahead of the " - " line.
				textControl.Selection.Text = string.Format("{0}", elem.FirstNode.ToString());
				pos = textControl.Selection.Start;
				if (level < maxLevel)
				{
					textControl.Select(pos, 0);
					textControl.Selection.Text = "\n";
					pos = textControl.Selection.Start;

					InsertBulletList(textControl, ref pos, elem, level + 1, maxLevel, lineBetween, level0Color, defaultColor);
					pos = textControl.Selection.Start;

					// A blank line goes only between top-level items, and only when LineBetween is
					// set and another item follows.
					if ((level == 0 & lineBetween) && elem.NextNode != null)
					{
						textControl.Select(pos, 0);
						textControl.Selection.Text = "\n";
						pos = textControl.Selection.Start;
					}
				}
				else
				{
					string pstring;
					// At MaxLevel the subtree becomes one line: the element's own value if it has
					// no child elements, else only the first descendant's value.
					if (elem.Descendants().Count() == 0)
						pstring = string.Format("<p> - {0}</p>", elem.Value);
					else
						pstring = string.Format("<p> - {0}</p>", elem.Descendants().First().Value);
					// Wrapping the value in a p element lets markup inside it, such as Bold or
					// Italic elements, be parsed and styled by InsertXmlString.
					XElement xml = XUtil.TryParse(pstring, true);
					if (xml == null)
						xml = new XElement("p", " - " + (elem.Descendants().Count() == 0 ? elem.Value : elem.Descendants().First().Value));
					Selection sel = new Selection(pos, 0);
					sel.ForeColor = defaultColor;
					InsertXmlString(xml, ref pos, textControl, sel);

					if (lineBetween || maxLevel > 0)
						if (elem.Descendants().Count() > 0)
						{
							textControl.Select(pos, 0);
							textControl.Selection.Text = "\n";
						}
					pos = textControl.Selection.Start;
				}
			}
		}

		private void InsertXmlString(XElement eValue, ref int pos, ITextControl textControl, Selection selection)
		{
			foreach (XNode n in eValue.Nodes())
			{
				if (n.NodeType == System.Xml.XmlNodeType.Text)
				{
					// XText.ToString returns the escaped form, so entities are turned back into
					// characters: "a &amp; b" is inserted as "a & b".
					selection.Text = XUtil.XmlSpecialCharactersUnescape(n.ToString());
					textControl.Selection = selection;
					pos = textControl.Selection.Start;
					continue;
				}
				else if (n.NodeType == System.Xml.XmlNodeType.Element)
				{
					XElement e = (XElement)n;
					// Tag names match case-insensitively. Other elements pass their content
					// through with the current style.
					if (string.Compare(e.Name.LocalName, "Bold", true) == 0)
						selection.Bold = true;
					else if (string.Compare(e.Name.LocalName, "Italic", true) == 0)
						selection.Italic = true;
					else if (string.Compare(e.Name.LocalName, "Strikeout", true) == 0)
						selection.Strikeout = true;
					else if (string.Compare(e.Name.LocalName, "Underline", true) == 0)
						selection.Underline = FontUnderlineStyle.SingleThick;

					InsertXmlString(e, ref pos, textControl, selection);

					if (string.Compare(e.Name.LocalName, "Bold", true) == 0)
						selection.Bold = false;
					else if (string.Compare(e.Name.LocalName, "Italic", true) == 0)
						selection.Italic = false;
					else if (string.Compare(e.Name.LocalName, "Strikeout", true) == 0)
						selection.Strikeout = false;
					else if (string.Compare(e.Name.LocalName, "Underline", true) == 0)
						selection.Underline = FontUnderlineStyle.None;
				}
			}
		}

		private void InsertCustomTable(ITextControl textControl, XElement node, TXTextControl.TextField field, XElement[] headers, IEnumerable<XElement> rows, bool useWidths = false)
		{
			string border = node.Attribute("ShowBorder")?.Value.ToLower();
			bool includeBorder = border == "true";

			string header = node.Attribute("ShowHeader")?.Value.ToLower();
			bool includeHeader = header == "true";

			int numberColumns;
			if (!Int32.TryParse(node.Attribute("Columns")?.Value, out numberColumns))
			{
				// A missing or non-numeric Columns attribute gives 5 columns, whatever the header
				// count.
				numberColumns = 5; // set as default
			}

			int colCursor = 1;
			int rowCursor = 1;

			// need to set the input position to the field start or the table will not be positioned correctly
			textControl.InputPosition = new InputPosition(field.Start);

			if (field.Name.Contains("PreceedText="))
			{
				InsertBorderText(BorderTextType.Preceed, new TXTextControlUtil.FieldInfo(field), textControl);
			}

			if (field.Name.Contains("SucceedText="))
			{
				InsertBorderText(BorderTextType.Succeed, new TXTextControlUtil.FieldInfo(field), textControl);
			}

			// need to clears the text in the field since the data will be inserted inside the table
			// that will replace the fld text
			field.Text = string.Empty;
			textControl.InputPosition = new InputPosition(field.Start);
			int tableID = field.ID + 888;
			// When this returns, the border text has already been inserted and the field text
			// cleared.
			int rowsCount = rows.Count() + (includeHeader ? 1 : 0);
			if (rowsCount < 1)
				return;
			textControl.Tables.Add(rowsCount, numberColumns, tableID);
			Table newTable = textControl.Tables.GetItem(tableID);
			int colWidth = (int)(newTable.Columns.GetItem(1).Width * .9);

			if (useWidths)
			{
				for (int c = 1; c <= headers.Length; c++)
				{
					XElement headerElem = headers[c - 1];
					XAttribute attrWidth = headerElem.Attribute("Width");
					colWidth = int.Parse(attrWidth.Value);
					newTable.Columns.GetItem(c).Width = colWidth;
				}
			}
			else
			{
				for (int c = 1; c <= headers.Length; c++)
				{
					newTable.Columns.GetItem(c).Width = colWidth;
				}
			}

			if (includeHeader)
			{
				foreach (XElement headerElem in headers)
				{
					int colSpan = 1;

					if (headerElem.HasAttributes)
					{
						XAttribute attrName = headerElem.Attribute("Name");

						// A missing or non-numeric ColSpan counts as 1. The cursor moves past the
						// span, so spans 2 and 1 put headers in columns 1 and 3.
						colSpan = int.TryParse(headerElem.Attribute("ColSpan")?.Value, out colSpan) ? colSpan : 1;

						if (attrName != null)
						{
							newTable.Cells.GetItem(1, colCursor).Text = attrName.Value;
						}

						newTable.Cells.GetItem(1, colCursor).CellFormat.BackColor = Color.LightGray;

						//merge cells if colspan is 2 or more
						if (colSpan > 1)
						{
							// A span of 3 starting at column 2 merges columns 2 to 4 of the header
							// row.
							newTable.Select(1, colCursor, 1, (colCursor + colSpan) - 1);
							newTable.MergeCells();
						}
					}

					colCursor += colSpan;
				}
				rowCursor++;
			}

			lastTableID++;

			foreach (XElement row in rows)
			{
				IEnumerable<XElement> columns = row.Elements("Column");

				if (columns != null)
				{
					colCursor = 1;

					foreach (XElement column in columns)
					{
						// ColSpan is read before the column limit check, and values past the
						// Columns count are dropped.
						int ColSpan = int.TryParse(column.Attribute("ColSpan")?.Value, out ColSpan) ? ColSpan : 1;

						if (colCursor > numberColumns)
							break;

						TableCell cell = newTable.Cells.GetItem(rowCursor, colCursor);
						cell.Text = column.Value;

						FormatCustomTableCell(textControl, cell, column);

						if (includeBorder)
						{

							cell.CellFormat.LeftBorderWidth = 1;
							cell.CellFormat.LeftBorderColor = tableBorder;
							cell.CellFormat.RightBorderWidth = 1;
							cell.CellFormat.RightBorderColor = tableBorder;
							cell.CellFormat.TopBorderWidth = 1;
							cell.CellFormat.TopBorderColor = tableBorder;
							cell.CellFormat.BottomBorderWidth = 1;
							cell.CellFormat.BottomBorderColor = tableBorder;
						}
						else
						{
							cell.CellFormat.LeftBorderWidth = 0;
							// Without borders the width is 0 and the color matches the cell
							// background.
							cell.CellFormat.LeftBorderColor = cell.CellFormat.BackColor;
							cell.CellFormat.RightBorderWidth = 0;
							cell.CellFormat.RightBorderColor = cell.CellFormat.BackColor;
							cell.CellFormat.TopBorderWidth = 0;
							cell.CellFormat.TopBorderColor = cell.CellFormat.BackColor;
							cell.CellFormat.BottomBorderWidth = 0;
							cell.CellFormat.BottomBorderColor = cell.CellFormat.BackColor;
						}

						if (ColSpan > 1)
						{
							newTable.Select(rowCursor, colCursor, rowCursor, (colCursor + ColSpan) - 1);
							newTable.MergeCells();
						}
						colCursor += ColSpan;
					}
				}

				rowCursor++;
			}
		}

		private void FormatCustomTableCell(ITextControl textControl, TableCell cell, XElement column)
		{
			string format = column.Attribute("Format")?.Value;

			if (!String.IsNullOrEmpty(format))
			{
				// Entries must match the FontStyles member names exactly, with no spaces:
				// "Bold,Italic" sets both, while "Bold, Italic" sets only bold.
				List<string> inputs = format.Split(',').ToList();

				if (!inputs.Any())
					return;

				// Selecting the cell makes the Selection style calls below apply to its text,
				// which the caller has already set.
				cell.Select();

				if (inputs.Contains(FontStyles.Bold.ToString()))
				{
					textControl.Selection.Bold = true;
				}

				if (inputs.Contains(FontStyles.Underline.ToString()))
				{
					textControl.Selection.Underline = FontUnderlineStyle.SingleThick;
				}

				if (inputs.Contains(FontStyles.Italic.ToString()))
				{
					textControl.Selection.Italic = true;
				}

				if (inputs.Contains(FontStyles.Strike.ToString()))
				{
					textControl.Selection.Strikeout = true;
				}
			}
		}

		private void InsertSingleTable(ITextControl textControl, XElement node, TXTextControl.TextField field, XElement[] headers, IEnumerable<XElement> rows, bool useWidths)
		{
			int colCursor = 1;
			int rowCursor = 2;

			// need to set the input position to the field start or the table will not be positioned correctly
			textControl.InputPosition = new InputPosition(field.Start);

			if (field.Name.Contains("PreceedText="))
			{
				InsertBorderText(BorderTextType.Preceed, new TXTextControlUtil.FieldInfo(field), textControl);
			}

			if (field.Name.Contains("SucceedText="))
			{
				InsertBorderText(BorderTextType.Succeed, new TXTextControlUtil.FieldInfo(field), textControl);
			}

			// need to clears the text in the field since the data will be inserted inside the table
			// that will replace the fld text
			field.Text = string.Empty;
			textControl.InputPosition = new InputPosition(field.Start);
			int tableID = field.ID + 888;
			// One header row plus one row per data row, with one column per header.
			textControl.Tables.Add(rows.Count() + 1, headers.Length, tableID);
			Table newTable = textControl.Tables.GetItem(tableID);
			int colWidth = (int)(newTable.Columns.GetItem(1).Width * .9);

			if (useWidths)
			{
				for (int c = 1; c <= headers.Length; c++)
				{
					XElement headerElem = headers[c - 1];
					XAttribute attrWidth = headerElem.Attribute("Width");
					colWidth = int.Parse(attrWidth.Value);
					newTable.Columns.GetItem(c).Width = colWidth;
				}
			}
			else
			{
				for (int c = 1; c <= headers.Length; c++)
				{
					newTable.Columns.GetItem(c).Width = colWidth;
				}
			}

			foreach (XElement header in headers)
			{
				if (header.HasAttributes)
				{
					XAttribute attrName = header.Attribute("Name");
					if (attrName != null)
					{
						newTable.Cells.GetItem(1, colCursor).Text = attrName.Value;
					}

					newTable.Cells.GetItem(1, colCursor).CellFormat.BackColor = Color.LightGray;
				}
				colCursor++;
			}

			lastTableID++;

			foreach (XElement row in rows)
			{
				IEnumerable<XElement> columns = row.Elements("Column");

				if (columns != null)
				{
					colCursor = 1;

					foreach (XElement column in columns)
					{
						if (colCursor > headers.Length)
							break;

						TableCell cell = newTable.Cells.GetItem(rowCursor, colCursor);
						cell.Text = column.Value;
						cell.CellFormat.LeftBorderWidth = 1;
						cell.CellFormat.LeftBorderColor = tableBorder;
						cell.CellFormat.RightBorderWidth = 1;
						cell.CellFormat.RightBorderColor = tableBorder;
						cell.CellFormat.TopBorderWidth = 1;
						cell.CellFormat.TopBorderColor = tableBorder;
						cell.CellFormat.BottomBorderWidth = 1;
						cell.CellFormat.BottomBorderColor = tableBorder;

						colCursor++;
					}
				}

				rowCursor++;
			}
		}

		private void InsertCollection(ITextControl textControl, XElement node, TXTextControl.TextField field, bool nodeIsCollection)
		{
			// When nodeIsCollection is set the node itself is the collection. Otherwise its
			// Collection child is required.
			if (!node.HasElements)
				return;

			XElement collectionElem = node.Element("Collection");
			XAttribute numColumnsAttrib = null;

			if (node.HasAttributes)
			{
				numColumnsAttrib = node.Attribute("ColumnCount");
			}

			if (nodeIsCollection)
			{
				collectionElem = node;
			}
			else if (collectionElem == null)
			{
				return;
			}

			IEnumerable<XElement> columns = collectionElem.Elements();

			int lengthColumn = 0;

			int colCursor = 1;
			int rowCursor = 2;

			bool fieldsHaveDisplayOrder = false;

			List<string> columnHeaders = new List<string>();

			SortedList<int, XElement> sortedCollection = new SortedList<int, XElement>();

			// Only the first child decides whether DisplayOrder is used, and a first child without
			// attributes means document order.
			if (columns.FirstOrDefault() != null && columns.FirstOrDefault().HasAttributes)
			{
				//we expect everything to have displayorder or not
				fieldsHaveDisplayOrder = columns.FirstOrDefault().Attribute("DisplayOrder") != null;
			}

			foreach (XElement c in columns)
			{
				if (fieldsHaveDisplayOrder)
				{
					// The widest child decides the columns. On a tie the earlier child wins, and
					// header names follow that child's attribute order, leaving out DisplayOrder.
					if (c.Attributes().Count() - 1 > lengthColumn)
					{
						lengthColumn = c.Attributes().Count() - 1; //account for display order
						columnHeaders.Clear();
						foreach (XAttribute attr in c.Attributes())
						{
							if (attr.Name != "DisplayOrder")
								columnHeaders.Add(attr.Name.LocalName);
						}
					}
				}
				else //dynamic signature
				{
					if (c.Attributes().Count() > lengthColumn)
					{
						lengthColumn = c.Attributes().Count();

						columnHeaders.Clear();

						foreach (XAttribute attr in c.Attributes())
						{
							columnHeaders.Add(attr.Name.LocalName);
						}
					}
					else if (numColumnsAttrib != null)
					{
						//this is probably a signature
						lengthColumn = int.Parse(numColumnsAttrib.Value);
					}
				}
			}

			// With no columns the method returns here, before the field is changed.
			if (lengthColumn == 0)
				return;

			if (fieldsHaveDisplayOrder)
			{
				foreach (XElement c in columns)
				{
					// Once the first child has DisplayOrder, every child needs an integer
					// DisplayOrder or this throws.
					int order = int.Parse(c.Attribute("DisplayOrder").Value);

					// Duplicate DisplayOrder values move to the next free key, so orders 1, 1, 2
					// become keys 1, 2, 3 and tied elements keep document order.
					while (sortedCollection.ContainsKey(order))
						order++;

					sortedCollection.Add(order, c);
				}

			}

			// With PreceedText the field text is kept and the table goes after it. Otherwise the
			// field is emptied first.
			if (field.Name.Contains("PreceedText="))
			{
				InsertBorderText(BorderTextType.Preceed, new TXTextControlUtil.FieldInfo(field), textControl);
				textControl.InputPosition = new InputPosition(field.Start + field.Text.Length);
			}
			else
			{
				// need to clears the text in the field since the data will be inserted inside the table 
				// that will replace the field since signature fields do not contain SucceedText or PreceedText
				field.Text = string.Empty;
				textControl.InputPosition = new InputPosition(field.Start);
			}

			// create an id for the table from the field id
			int tableID = field.ID + 555;

			// create table with enough rows to enter name/value pairs
			// if no column names exist, the values are filled across the rows
			if (numColumnsAttrib != null && columnHeaders.Count == 0)
				textControl.Tables.Add((columns.Count() + 1) / 2, lengthColumn, tableID);
			else
				textControl.Tables.Add(columns.Count() + 1, lengthColumn, tableID);

			// The headerless grid was given (n + 1) / 2 rows for n children, so 7 values in 2
			// columns fill 4 rows. Otherwise there is one header row plus one row per child.
			Table newTable = textControl.Tables.GetItem(tableID);

			// sets width of each column to 80% of the width of the first column
			int colWidth = (int)(newTable.Columns.GetItem(1).Width * .8);

			for (int c = 1; c <= lengthColumn; c++)
			{
				newTable.Columns.GetItem(c).Width = colWidth;
			}

			// inserts column headers dynamically into first table row
			foreach (string column in columnHeaders)
			{
				newTable.Cells.GetItem(1, colCursor).Text = column;
				newTable.Cells.GetItem(1, colCursor).CellFormat.BackColor = Color.LightGray;
				colCursor++;
			}

			rowCursor = 2; // header always first row, start after first row

			//use sorted by display order
			if (fieldsHaveDisplayOrder)
			{
				foreach (XElement row in sortedCollection.Values)
				{
					SetRowValues(textControl, row, columnHeaders, rowCursor, newTable);
					rowCursor++;
				}

			}
			else if (numColumnsAttrib != null && columnHeaders.Count == 0)
			{
				// The headerless grid starts in row 1 and wraps to the next row after lengthColumn
				// cells.
				rowCursor = 1;
				colCursor = 1;
				foreach (XElement column in columns)
				{
					TableCell cell = newTable.Cells.GetItem(rowCursor, colCursor);
					string text = column.Value;
					// The markers count only when both appear. All of them are removed and the
					// whole cell is struck out.
					if (text != null && text.Contains("<strikethru>") && text.Contains("</strikethru>"))
					{
						text = text.Replace("<strikethru>", "").Replace("</strikethru>", "");
						cell.Select();
						textControl.Selection.Strikeout = true;
					}
					cell.Text = text;

					cell.CellFormat.LeftBorderWidth = 1;
					cell.CellFormat.LeftBorderColor = tableBorder;
					cell.CellFormat.RightBorderWidth = 1;
					cell.CellFormat.RightBorderColor = tableBorder;
					cell.CellFormat.TopBorderWidth = 1;
					cell.CellFormat.TopBorderColor = tableBorder;
					cell.CellFormat.BottomBorderWidth = 1;
					cell.CellFormat.BottomBorderColor = tableBorder;

					colCursor++;

					if (colCursor > lengthColumn)
					{
						colCursor = 1;
						rowCursor++;
					}
				}
			}
			else
			{
				foreach (XElement row in columns)
				{
					SetRowValues(textControl, row, columnHeaders, rowCursor, newTable);
					rowCursor++;
				}
			}

			lastTableID++;
		}

		/// <summary>
		/// Writes one bordered cell per header. A missing attribute leaves its cell empty, and
		/// DisplayOrder never shows because it is not a header.
		/// </summary>
		private void SetRowValues(ITextControl textControl, XElement row, List<string> columnHeaders, int rowCursor, Table newTable)
		{
			int colCursor = 1;

			foreach (string header in columnHeaders)
			{
				TableCell cell = newTable.Cells.GetItem(rowCursor, colCursor);
				cell.CellFormat.LeftBorderWidth = 1;
				cell.CellFormat.LeftBorderColor = tableBorder;
				cell.CellFormat.RightBorderWidth = 1;
				cell.CellFormat.RightBorderColor = tableBorder;
				cell.CellFormat.TopBorderWidth = 1;
				cell.CellFormat.TopBorderColor = tableBorder;
				cell.CellFormat.BottomBorderWidth = 1;
				cell.CellFormat.BottomBorderColor = tableBorder;
				XAttribute attr = row.Attribute(header);

				if (attr != null)
				{
					string text = attr.Value;

					// if the attribute value contains strikethru markers, remove them and set strikeout style
					if (text != null)
					{
						if (text.Contains("<strikethru>") && text.Contains("</strikethru>"))
						{
							text = text.Replace("<strikethru>", "").Replace("</strikethru>", "");
							cell.Select();
							textControl.Selection.Strikeout = true;
						}
						cell.Text = text;
					}
				}

				colCursor++;
			}
		}
	}
}
