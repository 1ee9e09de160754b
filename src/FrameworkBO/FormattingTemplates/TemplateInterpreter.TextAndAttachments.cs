/*
 * Fills merge fields in a TX Text Control document from XML nodes, and prepares attachment files
 * so they can be placed into the document. The list, case-module, default-text and HTML writers
 * read the field's parameters through FieldInfo and call InsertBorderText to place the configured
 * preceding and succeeding text around the field. The attachment helpers work as a chain:
 * RationalizeContentType normalises a type, the predicates classify it, and CreateImageFromFile
 * writes a temp file and inserts it as an image. Along the way, CreateUseableArray resamples TIFF
 * pages, TranslateToFilterIndex picks the import filter, and ComputeScaling sizes the result.
 * State shared with the rest of the class includes lastTableID, processingHeader, uiParameters and
 * the lazily created rasterCodecs/prmImage pair.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Drawing;
using TXTextControl;
using cyviRix.Framework.Xml;
using System.IO;
using Neo.Core;
using System.Linq;
using cyviRix.ApplicationServer.Images;
using ApplicationServer.Interfaces;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.ImageProcessing;
using System.Xml.XPath;
using cyviRix.Prm.BusinessObject;
using System.Data;
using cyviRix.Framework.Util;

namespace FrameworkBO.FormattingTemplates
{
	public partial class TemplateInterpreter
	{
		/// <summary>
		/// Replaces the field with a two-column bordered table, one row per child element: the Name
		/// attribute goes in column 1 and the element text in column 2. A node without children
		/// leaves the field untouched.
		/// </summary>
		private void InsertNamedList(ITextControl textControl, XElement node, TextField field)
		{
			if (!node.HasElements)
				return;

			IEnumerable<XElement> elements = node.Elements();

			// With a PreceedText parameter, the border text is placed before the field and the
			// cursor returns to the field start. Otherwise the field is emptied so the table takes
			// its place.
			if (field.Name.Contains("PreceedText="))
			{
				InsertBorderText(BorderTextType.Preceed, new TXTextControlUtil.FieldInfo(field), textControl);
				textControl.InputPosition = new TXTextControl.InputPosition(field.Start);
			}
			else
			{
				field.Text = string.Empty;
				textControl.InputPosition = new TXTextControl.InputPosition(field.Start);
			}

			//Establish a table with the following info.
			int tableID = field.ID + 777;

			textControl.Tables.Add(elements.Count(), 2, tableID);
			Table table = textControl.Tables.GetItem(tableID);

			// Both columns are set to 80% of the first column's starting width, e.g. 3000 becomes
			// 2400 for each column.
			int newSize = (int)(table.Columns.GetItem(1).Width * 0.8);

			for (int i = 1; i <= 2; i++)
				table.Columns.GetItem(i).Width = newSize;

			// TX Text Control rows and columns are 1-based, so the row counter starts at 1 and
			// advances once per element.
			int index = 1;
			foreach (XElement element in elements)
			{
				TableCell nameCell = table.Cells.GetItem(index, 1);
				TableCell valueCell = table.Cells.GetItem(index, 2);

				nameCell.CellFormat.LeftBorderWidth = 1;
				nameCell.CellFormat.LeftBorderColor = tableBorder;
				nameCell.CellFormat.RightBorderWidth = 1;
				nameCell.CellFormat.RightBorderColor = tableBorder;
				nameCell.CellFormat.TopBorderWidth = 1;
				nameCell.CellFormat.TopBorderColor = tableBorder;
				nameCell.CellFormat.BottomBorderWidth = 1;
				nameCell.CellFormat.BottomBorderColor = tableBorder;

				valueCell.CellFormat.LeftBorderWidth = 1;
				valueCell.CellFormat.LeftBorderColor = tableBorder;
				valueCell.CellFormat.RightBorderWidth = 1;
				valueCell.CellFormat.RightBorderColor = tableBorder;
				valueCell.CellFormat.TopBorderWidth = 1;
				valueCell.CellFormat.TopBorderColor = tableBorder;
				valueCell.CellFormat.BottomBorderWidth = 1;
				valueCell.CellFormat.BottomBorderColor = tableBorder;

				XAttribute nameAttribute = element.Attribute("Name");
				// A missing Name attribute leaves the name cell blank, but the row is still
				// written.
				if (nameAttribute != null)
					nameCell.Text = nameAttribute.Value;

				valueCell.Text = element.Value;

				index++;
			}

			// Advances the class-wide table counter after every inserted table.
			lastTableID++;
		}

		/// <summary>
		/// Builds the RTF for a list of RtfText children in a hidden scratch control, then loads
		/// the saved RTF into the real control near the field start. Plain elements are added as
		/// text lines; encoded elements are loaded as RTF or rebuilt as ink images.
		/// </summary>
		private void InsertRtfTextList(ITextControl textControl, XElement node, TextField field)
		{
			if (!node.HasElements)
				return;

			IEnumerable<XElement> elements = node.Elements("RtfText");

			// A scratch instance of the same control type keeps the intermediate edits out of the
			// visible document; the using block disposes it afterwards.
			using (ITextControl workingTextControl = (ITextControl)Activator.CreateInstance(textControl.GetType()))
			{
				workingTextControl.Create();
				if (!workingTextControl.IsServerTextControl)
				{
					workingTextControl.Size = textControl.Size;
					workingTextControl.ViewMode = textControl.ViewMode;
					workingTextControl.Visible = false;
					// Selection.FontSize is in twips, so it is divided by 20 to get points, e.g.
					// 220 twips becomes an 11 pt font.
					workingTextControl.Font = new System.Drawing.Font(textControl.Selection.FontName, textControl.Selection.FontSize / 20f);
				}

				workingTextControl.Select(0, 1);
				if (field.Name.Contains("PreceedText=") && elements.Count() > 0)
				{
					InsertBorderText(BorderTextType.Preceed, new TXTextControlUtil.FieldInfo(field), textControl);
					// Each append first selects the last character, so the new text goes at the
					// end of what the scratch control holds.
					workingTextControl.Select(workingTextControl.Text.Length - 1, 1);
				}
				else
				{
					workingTextControl.Selection.Text = "\n";
				}

				foreach (XElement element in elements)
				{
					workingTextControl.Select(workingTextControl.Text.Length - 1, 1);
					workingTextControl.Selection.Bold = false;
					// Each of these optional attributes changes how one element is written; an
					// absent attribute simply skips its step.
					XAttribute graphicNoteUidAttribut = element.Attribute("GraphicNoteUid");
					XAttribute precedingTextAttribute = element.Attribute("PrecedingText");
					XAttribute encodedAttribute = element.Attribute("Encoded");
					XAttribute addendumParenthesisAttribute = element.Attribute("AddendumParenthesis");

					if (precedingTextAttribute != null)
					{
						workingTextControl.Selection.Text = precedingTextAttribute.Value + "\n";
						workingTextControl.Select(workingTextControl.Text.Length - 1, 1);
					}
					if (addendumParenthesisAttribute != null)
					{
						workingTextControl.Selection.Text = addendumParenthesisAttribute.Value + "\n";
						workingTextControl.Select(workingTextControl.Text.Length - 1, 1);
					}

					// The Encoded flag is compared in lower case, so "True" and "TRUE" also count.
					// The element text is then treated as RTF instead of plain text.
					if (encodedAttribute != null && encodedAttribute.Value.ToLower() == "true")
					{
						if (graphicNoteUidAttribut == null)
						{
							workingTextControl.Selection.Load(element.Value, StringStreamType.RichTextFormat);
						}
						else
						{
							byte[] inboundImageBytes = null;
							Guid graphicNoteUid = Guid.Empty;
							string result;
							// For graphic notes, the ink and note id are pulled from the RTF and
							// the note is looked up. The merged picture is then turned back into
							// RTF. If the extraction returns false, nothing is written for that
							// element.
							if (cyviRix.Framework.RTF.RTF.GetInkFromRtf(element.Value, out inboundImageBytes, out graphicNoteUid, out result))
							{
								cyviRix.Prm.BusinessObject.ListGraphicNote graphic = new ListGraphicNoteFactory(localContext).FindObject(graphicNoteUid);
								using (System.Drawing.Image image = CombineImageAndInk(null, graphic, inboundImageBytes))
								{
									string imgInRtf = ImageToRTFString(image);
									workingTextControl.Selection.Load(imgInRtf, StringStreamType.RichTextFormat);
								}
							}
						}
					}
					else
					{
						workingTextControl.Selection.Text = element.Value + "\n";
					}
				}

				// A trailing newline is added before the succeeding border text, then the whole
				// scratch content is saved as one RTF string.
				workingTextControl.Select(workingTextControl.Text.Length - 1, 1);
				workingTextControl.Selection.Text = "\n";
				workingTextControl.Select(workingTextControl.Text.Length - 1, 1);
				InsertBorderText(BorderTextType.Succeed, new TXTextControlUtil.FieldInfo(field), textControl);

				string rtf = null;
				workingTextControl.Save(out rtf, StringStreamType.RichTextFormat);
				// The RTF is loaded over one character selected two positions before the field
				// start.
				textControl.Select(field.Start - 2, 1);
				textControl.Selection.Load(rtf, StringStreamType.RichTextFormat);

			}
		}

		/// <summary>
		/// Copies bold, font name, size, italic, strikeout and underline from one selection onto
		/// another; both must be non-null.
		/// </summary>
		private void ResetFontCharacteristics(Selection output, 
		Selection container)
		{
			output.Bold = container.Bold;
			output.FontName = container.FontName;
			output.FontSize = container.FontSize;
			output.Italic = container.Italic;
			output.Strikeout = container.Strikeout;
			output.Underline = container.Underline;

		}

		/// <summary>
		/// Writes one line per child element with the case name and type, and places the border
		/// texts before and after the field. A node without children changes nothing.
		/// </summary>
		private void InsertCaseModules(XElement node, TextField field, ITextControl textControl)
		{
			if (!node.HasElements)
				return;

			TXTextControlUtil.FieldInfo fi = new TXTextControlUtil.FieldInfo(field);
			TXTextControl.Selection selection = new Selection(field.Start, field.Length);

			IEnumerable<XElement> elements = node.Elements();

			InsertBorderText(BorderTextType.Preceed, fi, textControl);
			StringBuilder sb = new StringBuilder();
			foreach (XElement element in elements)
			{
				XAttribute nameAttribute = element.Attribute("Name");
				XAttribute caseNameAttribute = element.Attribute("CaseName");
				XAttribute caseTypeAttribute = element.Attribute("CaseType");
				XAttribute caseStatusAttribute = element.Attribute("CaseStatus");



				// Every element adds its pieces and ends with a newline. For CaseName="A",
				// Name="N", CaseType="T" the line is "Case Name: A Type: N T".
				if (caseNameAttribute != null)
				{
					sb.Append("Case Name: " + caseNameAttribute.Value);
				}

				// When both Name and CaseType exist, both go after "Type:". When only one exists,
				// only that one is used; when neither exists, the type part is left out.
				if (caseTypeAttribute != null && nameAttribute != null)
				{
					sb.Append(" Type: " + nameAttribute.Value + " " + caseTypeAttribute.Value);
				}
				else if (nameAttribute != null)
				{
					sb.Append(" Type: " + nameAttribute.Value);
				}
				else if (caseTypeAttribute != null)
				{
					sb.Append(" Type: " + caseTypeAttribute.Value);
				}

				sb.Append("\n");
			}

			// The preceding border text is inserted before the field text is set, and the
			// succeeding text after it, which keeps the two in that order around the content.
			SetFieldText(textControl, field, sb.ToString());
			InsertBorderText(BorderTextType.Succeed, fi, textControl);
		}

		/// <summary>
		/// Fills an empty field with the DefaultText parameter and applies that parameter's
		/// optional font settings just for this write. If DefaultText is missing or empty, the
		/// field is not touched.
		/// </summary>
		private void InsertDefault(TextField field, ITextControl textControl)
		{
			TXTextControlUtil.FieldInfo fi = new TXTextControlUtil.FieldInfo(field);
			string defaultText = XmlLib.Unescape(XUtil.GetAttributeValue(fi.Parameters, "DefaultText"));

			if (string.IsNullOrEmpty(defaultText))
				return;	//Nothing to do...

			TXTextControl.Selection selection = new Selection(field.Start, field.Length);
			textControl.Selection = selection;

			// Each nullable keeps the selection's previous value, but only for settings the
			// parameters change. A null later means nothing needs restoring.
			bool? bold = null;
			bool? italic = null;
			FontUnderlineStyle? underline = null;
			string fontName = string.Empty;
			int? fontSize = null;

			string fontNameString = XUtil.GetAttributeValue(fi.Parameters, "DefaltFontName");
			int intFontSize = (int)XUtil.GetAttributeValue<double>(fi.Parameters, "DefaultFontSize", 0);

			if (XUtil.GetAttributeValue<bool>(fi.Parameters, "DefaultFontBold", false))
			{
				bold = selection.Bold;
				selection.Bold = true;
			}
			if (XUtil.GetAttributeValue<bool>(fi.Parameters, "DefaultFontItalic", false))
			{
				italic = selection.Italic;
				selection.Italic = true;
			}
			if (XUtil.GetAttributeValue<bool>(fi.Parameters, "DefaultFontUnderline", false))
			{
				underline = selection.Underline;
				selection.Underline = FontUnderlineStyle.Single;
			}
			if (!string.IsNullOrEmpty(fontNameString))
			{
				fontName = selection.FontName;
				selection.FontName = fontNameString;
			}
			if (intFontSize > 0)
			{
				fontSize = selection.FontSize;
				// Sizes are given in points and stored in twips, e.g. DefaultFontSize 11 becomes
				// 220.
				selection.FontSize = intFontSize * 20;
			}

			field.Text = XmlLib.Unescape(defaultText);

			// After the text is written, only the overridden properties are put back to their
			// saved values, so following text keeps the old formatting.
			if (bold != null)
				selection.Bold = (bool)bold;
			if (italic != null)
				selection.Italic = (bool)italic;
			if (underline != null)
				selection.Underline = (FontUnderlineStyle)underline;
			if (!string.IsNullOrEmpty(fontName))
				selection.FontName = fontName;
			if (fontSize != null)
				selection.FontSize = (int)fontSize;

		}

		/// <summary>
		/// Removes the field's text from the line using RemoveCharacters and returns true when only
		/// whitespace is left, or nothing at all.
		/// </summary>
		private bool LineOnlyContainsField(Line line, TextField field)
		{
			//This is done to insure we don't bother with lines that we are going to delete anyway.

			string lineText = line.Text;
			lineText = lineText.RemoveCharacters(field.Text);
			return string.IsNullOrWhiteSpace(lineText);
		}

		/// <summary>
		/// Loads the node's HTML into the field position after removing attachment links, then
		/// clears the field's own text. Both border texts are inserted first, so the HTML goes
		/// between them.
		/// </summary>
		private void InsertHTMLContent(XElement node, TextField field, ITextControl textControl)
		{
			TXTextControlUtil.FieldInfo fi = new TXTextControlUtil.FieldInfo(field);
			InsertBorderText(BorderTextType.Preceed, fi, textControl);
			InsertBorderText(BorderTextType.Succeed, fi, textControl);

			// The cursor is placed on the field's last character, before the field text, so the
			// loaded HTML lands inside the border texts.
			textControl.InputPosition = new TXTextControl.InputPosition(field.Start + field.Length - 1, TextFieldPosition.BeforeText);


			string htmlString = node.Value;

			// Removes each attachment anchor, from its opening tag through "Attachment Item</a>".
			// The search for the end starts 47 characters in, which is the length of the opening
			// prefix, and the cut skips 19 characters past the end index, which is the length of
			// the closing marker. If either marker is not found, the loop stops and the rest of
			// the text is kept.
			while (htmlString.Contains("cyviRix.FNC.OpenAttachment"))
			{
				int start = htmlString.IndexOf("<a href='#' onclick='cyviRix.FNC.OpenAttachment");

				if (start < 0)
					break;

				int end = htmlString.IndexOf("Attachment Item</a>", start + 47);

				if (end < 0)
					break;

				htmlString = htmlString.Substring(0, start) + htmlString.Substring(end + 19);

			}

			// The fragment is wrapped in a complete HTML document before Selection.Load reads it
			// as HTML.
			htmlString = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\"><html><head><title>scrap</title></head><body>" + htmlString + "</body></html>";
			textControl.Selection.Load(htmlString, StringStreamType.HTMLFormat);
			field.Text = string.Empty;
		}

		/// <summary>
		/// The member names double as parameter-name prefixes, so "Preceed" selects PreceedText,
		/// PreceedFontBold and similar parameters.
		/// </summary>
		private enum BorderTextType
		{
			Preceed,
			Succeed,
		}

		/// <summary>
		/// Inserts the configured text just before the field (Preceed) or at its last character
		/// (Succeed), with the optional font settings for that side. Returns false, and changes
		/// nothing, when the side's Text parameter is missing or empty.
		/// </summary>
		private bool InsertBorderText(BorderTextType borderTextType, TXTextControlUtil.FieldInfo fi, ITextControl textControl)
		{
			string text = XUtil.GetAttributeValue(fi.Parameters, borderTextType.ToString() + "Text");

			if (string.IsNullOrEmpty(text))
				return false;
			Selection selection;
			// While a header is being processed, a header is added and the selection is set inside
			// it at the same positions. In the body, the control's selection and input position
			// are moved instead.
			if (processingHeader)
			{
				HeaderFooterCollection headersAndFooters = textControl.HeadersAndFooters;
				headersAndFooters.Add(HeaderFooterType.Header);
				HeaderFooter header = headersAndFooters.GetItem(HeaderFooterType.Header);
				var headerFooter = header;
				if (borderTextType == BorderTextType.Preceed)
				{
					headerFooter.Selection = new Selection(fi.Field.Start - 1, 0);
				}

				else if (borderTextType == BorderTextType.Succeed)
				{
					headerFooter.Selection = new Selection((fi.Field.Start + fi.Field.Length) - 1, 0);
				}

				selection = headerFooter.Selection;
			}
			else
			{
				if (borderTextType == BorderTextType.Preceed)
				{
					selection = new Selection(fi.Field.Start - 1, 0);
				}

				else if (borderTextType == BorderTextType.Succeed)
				{
					selection = new Selection((fi.Field.Start + fi.Field.Length) - 1, 0);
				}
				else
					throw (new NotImplementedException("This shouldn't be hit unless more text types were added without implementation."));

				textControl.Selection = selection;
				textControl.InputPosition = new TXTextControl.InputPosition(selection.Start, TXTextControl.TextFieldPosition.BeforeText);
			}

			// The font settings are read with the same prefix as the text, e.g. SucceedFontSize 12
			// sets 240 twips on the selection.
			string fontNameString = XUtil.GetAttributeValue(fi.Parameters, borderTextType.ToString() + "FontName");
			int intFontSize = (int)XUtil.GetAttributeValue<double>(fi.Parameters, borderTextType.ToString() + "FontSize", 0);

			if (XUtil.GetAttributeValue<bool>(fi.Parameters, borderTextType.ToString() + "FontBold", false))
			{
				selection.Bold = true;
			}
			if (XUtil.GetAttributeValue<bool>(fi.Parameters, borderTextType.ToString() + "FontItalic", false))
			{
				selection.Italic = true;
			}
			if (XUtil.GetAttributeValue<bool>(fi.Parameters, borderTextType.ToString() + "FontUnderline", false))
			{
				selection.Underline = FontUnderlineStyle.Single;
			}
			if (!string.IsNullOrEmpty(fontNameString))
			{
				selection.FontName = fontNameString;
			}
			if (intFontSize > 0)
			{
				selection.FontSize = intFontSize * 20;
			}



			if (!string.IsNullOrEmpty(text))
			{
				// With the Newline parameter set, the unescaped text is written between two line
				// breaks, so it stands on its own line.
				if (XUtil.GetAttributeValue<bool>(fi.Parameters, "Newline", false))
				{
					selection.Text = Environment.NewLine + XmlLib.Unescape(text) + Environment.NewLine;
				}
				else
				{
					selection.Text = XmlLib.Unescape(text);
				}
			}

			return true;
		}

		/// <summary>
		/// Decides whether an attachment can be shown as an image. No type with no graphic note
		/// gives false, and no type with a graphic note gives true whatever the size.
		/// </summary>
		private bool PrintableImage(string attachmentContentType, ListGraphicNote graphic, int attachmentSize)
		{
			if (attachmentContentType == null && graphic == null)
			{

				return false;
			}
			else if (attachmentContentType == null && graphic != null)
			{
				return true;
			}
			else if (attachmentContentType == "jpg" ||
				attachmentContentType == "jpeg" ||
				attachmentContentType == "bmp" ||
				attachmentContentType == "gif" || (attachmentContentType == "png" && graphic == null))
			{
				return attachmentSize < maxAttachmentAllowed;

			}
			else if (attachmentContentType == "tiff" || attachmentContentType == "tif")
			{
				if (attachmentSize < maxTifAttachmentAllowed)
					return true;

			}
			return false;
		}

		/// <summary>
		/// True only for doc, docx and pdf. The type should already be normalised by
		/// RationalizeContentType, because the comparisons are exact and case-sensitive.
		/// </summary>
		private bool LoadableFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "doc" ||
				attachmentContentType == "docx" ||
				attachmentContentType == "pdf")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True for rtf, txt, text, htm, html and xml. Each of the single-type predicates below
		/// also returns false for null.
		/// </summary>
		private bool AppendableFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "rtf" ||
				attachmentContentType == "txt" ||
				attachmentContentType == "text" ||
				attachmentContentType == "htm" ||
				attachmentContentType == "html" ||
				attachmentContentType == "xml")
			{
				return true;
			}
			return false;
		}

		private bool WordFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "doc")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares the first two bytes of the content with two fixed values; both must match.
		/// </summary>
		private bool ReallyDocx(byte one, byte two)
		{
			return (one == 80 &&
			two == 75);
		}

		private bool WordXMLFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "docx")
			{
				return true;
			}
			return false;
		}


		private bool TextFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "txt" || attachmentContentType == "text")
			{
				return true;
			}
			return false;
		}

		private bool HTMLFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "htm" || attachmentContentType == "html")
			{
				return true;
			}
			return false;
		}

		private bool RtfFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "rtf")
			{
				return true;
			}
			return false;
		}
		private bool PDFFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "pdf")
			{
				return true;
			}
			return false;
		}

		private bool XMLFile(string attachmentContentType)
		{
			if (attachmentContentType == null)
				return false;

			if (attachmentContentType == "xml")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Normalises a type by removing every dot and lowering the case, so ".PNG" becomes "png".
		/// With no type, a thumbnail type containing jpeg or jpg and a size above zero gives "jpg";
		/// everything else gives "unknown".
		/// </summary>
		private string RationalizeContentType(string attachmentContentType, string thumbnailType, int size)
		{
			if (attachmentContentType == null)
			{
				if (thumbnailType != null)
				{
					if (thumbnailType.Contains("jpeg") || thumbnailType.Contains("jpg"))
					{
						if (size > 0)
						{
							return "jpg";
						}
					}
				}
				return "unknown";
			}
			else
				return attachmentContentType.Replace(".", "").ToLower();
		}

		/// <summary>
		/// Writes the attachment bytes, after TIFF conversion, to a temp file in common storage and
		/// inserts that file as an image at the current position. It then scales the image to the
		/// page and deletes the file. Returns "" on success, or the error message if the insert
		/// threw.
		/// </summary>
		private string CreateImageFromFile(Attachment attachment, RawAttachment raw,
			ITextControl textControl, string attachmentType, ObjectContext context)
		{
			string errorString = "";
			string tempFilename = CreateAttachmentFilename(attachment);
			FileStream fileStream = CommonStorageLib.CreateFile(tempFilename);
			BinaryWriter w = new BinaryWriter(fileStream);
			if (w != null)
			{

				// The bytes are written to the file one by one; the writer is flushed and closed
				// before the control reads the file.
				byte[] content = CreateUseableArray(raw.AttachmentContent, attachmentType);
				int cnt = content.Length;
				for (int i = 0; i < cnt; i++)
					w.Write(content[i]);

				w.Flush();
				w.Close();
			}

			TXTextControl.Image image = new TXTextControl.Image();
			image.SaveMode = ImageSaveMode.File;
			image.FileName = CommonStorageLib.BaseFolder + tempFilename;
			// The filter index comes from the normalised type and may be -1 when the type has no
			// mapping.
			image.FilterIndex = TranslateToFilterIndex(attachmentType, textControl);
			image.ExportFilterIndex = 4;
			image.ExportCompressionQuality = 75;
			image.ExportMaxResolution = 120;
			try
			{
				textControl.Images.Add(image, -1);
			}
			catch (Exception e)
			{
				errorString = "Unable to include image: " + e.Message;
			}

			// PageSize is converted to an integer Size and then passed to ComputeScaling, which
			// turns it into twips for the comparison with the image size.
			int scaling = ComputeScaling(image.Size, new System.Drawing.Size((int)textControl.PageSize.Width, (int)textControl.PageSize.Height), attachmentType);
			image.HorizontalScaling = scaling;
			image.VerticalScaling = scaling;
			File.Delete(CommonStorageLib.BaseFolder + tempFilename);

			return errorString;
		}

		/// <summary>
		/// Builds a temp file name from the attachment's Name, else its FileName, else its Uid.
		/// Invalid file-name characters become '_', then the current millisecond and an extension
		/// are added. For example, Name "a/b", millisecond 345 and type "tif" give "a_b345.jpg".
		/// </summary>
		private string CreateAttachmentFilename(Attachment attachment)
		{
			StringBuilder tempFilename = new StringBuilder();
			char[] invalidChars = Path.GetInvalidFileNameChars();

			string filenameWorking = null;
			if (attachment.Name != null && attachment.Name.Length > 0)
			{
				filenameWorking = attachment.Name;
			}
			else if (attachment.FileName != null && attachment.FileName.Length > 0)
			{
				filenameWorking = attachment.FileName;
			}
			else
			{
				filenameWorking = attachment.AttachmentUid.ToString();
			}

			foreach (char examine in invalidChars)
			{
				filenameWorking = filenameWorking.Replace(examine, '_');
			}

			tempFilename.Append(filenameWorking);


			tempFilename.Append(DateTime.Now.Millisecond.ToString());
			if (attachment.AttachmentContentType != null &&
				attachment.AttachmentContentType.Length > 0)
			{
				// Any type containing "tif", in any case, gets a .jpg extension. A type that
				// already starts with a dot is appended as it is; other types get a dot first.
				if (attachment.AttachmentContentType.ToLower().Contains("tif"))
				{
					tempFilename.Append(".jpg");
				}
				else if (attachment.AttachmentContentType.StartsWith("."))
				{
					tempFilename.Append(attachment.AttachmentContentType);

				}
				else
				{
					tempFilename.Append("." + attachment.AttachmentContentType);
				}

			}
			return tempFilename.ToString();
		}



		/// <summary>
		/// Leaves non-TIFF content as it is. TIFF content is loaded into the shared PrmImage and
		/// every page is resampled to 120 dpi and 8 bits per pixel, then the bytes of page 1 are
		/// returned. If loading fails, a single zero byte is returned.
		/// </summary>
		private byte[] CreateUseableArray(byte[] content, string attachmentType)
		{
			if (attachmentType.StartsWith("tif"))
			{
				// The codec objects and the assembly resolver are created once, on first TIFF use,
				// and then reused through the class fields.
				if (!prmImageInitialized)
				{
					AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(PrmImageUtilities.CurrentDomain_AssemblyResolve);
					rasterCodecs = new RasterCodecs();
					prmImage = new PrmImage(rasterCodecs);
					prmImageInitialized = true;
				}

				try
				{
					prmImage.SetImage(1, content);
				}
				catch (Exception)
				{
					return new byte[] { 0x00 };
				}

				int resolutionX = 120;
				int resolutionY = 120;
				int bitsPerPixel = 8;
				ImageOutputTypes outputType = ImageOutputTypes.None;
				ImageFormats outputImageFormat = ImageFormats.None;
				List<byte[]> bytesResult = null;

				// The page-save mode depends on whether the output format supports native
				// multipage. Append writes every page into one stream; Overwrite writes each page
				// as page 1 and stores it back one page at a time.
				CodecsSavePageMode savePageMode = PrmImage.SupportsNativeMultiPage(outputImageFormat) ? CodecsSavePageMode.Append : CodecsSavePageMode.Overwrite;

				using (MemoryStream ms = new MemoryStream())
				{
					// Format does not support native multipage but the new format does so process all the PrmImage pages together
					if (!PrmImage.SupportsNativeMultiPage(outputImageFormat) && PrmImage.SupportsNativeMultiPage(prmImage.ImageFormat) &&
						prmImage.PageCount > 1)
					{
						bytesResult = new List<byte[]>();
					}

					for (int pageNumber = 1; pageNumber <= prmImage.PageCount; pageNumber++)
					{
						using (RasterImage image = prmImage.GetRasterImage(pageNumber))
						{
							int newWidth = 0;
							int newHeight = 0;
							// Sizes are scaled by the ratio of resolutions, e.g. a 300 dpi page
							// 2400 pixels wide becomes 120/300*2400 = 960 wide. The other side is
							// kept until its own resolution is handled.
							if (resolutionX != 0 && resolutionX != image.XResolution)
							{
								newWidth = Convert.ToInt32(resolutionX / (double)image.XResolution * image.Width);
								image.XResolution = resolutionX;
								// Preserve Y size
								newHeight = image.Height;
							}

							if (resolutionY != 0 && resolutionY != image.YResolution)
							{
								newHeight = Convert.ToInt32(resolutionY / (double)image.YResolution * image.Height);
								image.YResolution = resolutionY;

								if (newWidth == 0)
								{
									// Preserve X size
									newWidth = image.Width;
								}
							}

							// The resize only runs when at least one resolution changed, because
							// both new sizes are set in that case.
							if (newWidth > 0 && newHeight > 0)
							{
								SizeCommand resizeCommand = new SizeCommand(newWidth, newHeight, RasterSizeFlags.None);
								resizeCommand.Run(image);
							}

							if (image.GrayscaleMode == RasterGrayscaleMode.None)
							{
								if (outputType == ImageOutputTypes.Gray ||
									outputType == ImageOutputTypes.Monochrome)
								{
									bitsPerPixel = 8;
									GrayscaleCommand grayscaleCommand = new GrayscaleCommand(bitsPerPixel);
									grayscaleCommand.Run(image);
								}
							}

							// If monochrome is selected or image format is only 1 bit per pixel, if the bits per pixel is not 1, convert it.
							// This way, all other bits per pixel settings are preserved for color and grayscale images and will not cause
							// losing image quality
							if (outputType == ImageOutputTypes.Monochrome && image.BitsPerPixel != 1)
							{
								bitsPerPixel = 1;
							}

							// With bitsPerPixel at 8, any page at another depth is converted to 8
							// bits. Monochrome output would instead force 1 bit with a fixed
							// palette.
							if (bitsPerPixel != image.BitsPerPixel)
							{
								ColorResolutionCommand bitsCommand = new ColorResolutionCommand();
								bitsCommand.BitsPerPixel = outputType == ImageOutputTypes.Monochrome ? 1 : bitsPerPixel;

								if (outputType == ImageOutputTypes.Monochrome)
								{
									bitsCommand.PaletteFlags = ColorResolutionCommandPaletteFlags.Fixed;
								}

								bitsCommand.Run(image);
							}

							RasterImageFormat rasterImageFormat = PrmImage.ConvertImageFormat(outputImageFormat);
							rasterCodecs.Save(image, ms, rasterImageFormat, image.BitsPerPixel, 1, 1, savePageMode == CodecsSavePageMode.Overwrite ? 1 : pageNumber, savePageMode);

							if (bytesResult != null)
							{
								bytesResult.Add(ms.ToArray());
							}
							else if (savePageMode == CodecsSavePageMode.Overwrite)
							{
								prmImage.SetImage(pageNumber, ms.ToArray());
							}
						} // using new RasterImage
					}

					// Multipage results replace the image in one call. In Append mode, the single
					// stream holding all pages replaces it instead.
					if (bytesResult != null)
					{
						prmImage.SetImage(bytesResult.ToArray());
					}
					else if (savePageMode == CodecsSavePageMode.Append)
					{
						prmImage.SetImage(ms.ToArray());
					}
				} // using new MemoryStream


				return prmImage.GetImage(1);
			}
			return content;
		}

		/// <summary>
		/// Maps a type to an import filter index only when the control's ImportFilters contains
		/// that type. Otherwise, or for an unlisted type, the result is -1.
		/// </summary>
		private int TranslateToFilterIndex(string type, ITextControl textControl)
		{
			int index = -1;

			if (textControl.Images.ImportFilters.Contains(type))
			{
				if (type == "bmp")
				{
					index = 1;
				}
				else if (type == "tif" || type == "tiff")
				{
					index = 5;
				}
				else if (type == "wmf")
				{
					index = 3;
				}
				else if (type == "png")
				{
					index = 4;
				}
				else if (type == "jpg" || type == "jpeg")
				{
					index = 5;
				}
				else if (type == "gif")
				{
					index = 6;
				}
			}

			return index;
		}

		/// <summary>
		/// Returns a scaling percentage from the image size and the page size, with the page given
		/// in points and turned into twips by multiplying by 20. TIFF images use the ratios
		/// directly; other images use a formula that depends on whether either side is 10000 or
		/// more.
		/// </summary>
		private int ComputeScaling(System.Drawing.Size imageSize, System.Drawing.Size pageSize, string attachmentType)
		{
			double controlWidthTwip = pageSize.Width * 20;
			double controlHeightTwip = pageSize.Height * 20;

			int widthPercentage = (int)(((double)imageSize.Width / controlWidthTwip) * 100);	// image twip to control page twip equ
			int heightPercentage = (int)(((double)imageSize.Height / controlHeightTwip) * 100);	// image twip to control page twip equ

			// For TIFF, a landscape image takes the smaller ratio and a portrait image the larger.
			// For example, with a 12000 by 16000 twip page, a portrait 3000 by 6000 image gives
			// 25% and 37%, so 37 is returned.
			if (attachmentType.StartsWith("tif"))
			{	// to stack the images with a fixed width, the scaling has to be computed at the width where it will be stacked, not the page width
				if (imageSize.Width > imageSize.Height)
				{	// landscape
					if (widthPercentage <= heightPercentage)
					{
						return widthPercentage;
					}
					else
					{
						return heightPercentage;
					}
				}
				else
				{
					if (widthPercentage <= heightPercentage)
					{
						return heightPercentage;
					}
					else
					{
						return widthPercentage;
					}
				}
			}
			else
			{
				int percentage = 0;
				// When both sides are under 10000, the chosen ratio is subtracted from 200. For
				// example, a 6000 by 4000 landscape image on a 12000 by 16000 page gives 50% and
				// 25%, takes 25, and returns 175.
				if (imageSize.Width < 10000 && imageSize.Height < 10000)
				{
					if (imageSize.Width > imageSize.Height)
					{
						// landscape
						percentage = widthPercentage > heightPercentage ? heightPercentage : widthPercentage;
					}
					else
					{
						percentage = widthPercentage > heightPercentage ? widthPercentage : heightPercentage;
					}
					percentage = 200 - percentage;
				}
				else if ((imageSize.Width >= 10000 && imageSize.Height < 10000) || (imageSize.Height >= 10000 && imageSize.Width < 10000))
				{
					if (imageSize.Width >= 10000)
					{
						percentage = widthPercentage;
					}
					else
					{
						percentage = heightPercentage;
					}
				}
				else
				{
					if (imageSize.Width > imageSize.Height)
					{
						// landscape
						percentage = widthPercentage > heightPercentage ? heightPercentage : widthPercentage;
					}
					else
					{
						percentage = widthPercentage > heightPercentage ? widthPercentage : heightPercentage;
					}
				}
				return percentage;
			}
		}

		/// <summary>
		/// Builds a Field XML element from the text that follows the first dot, skipping the
		/// character right after the dot. For example, name "N" and text "Q. Meds" give &lt;Field
		/// Name="N" &gt;Meds&lt;/Field&gt;. Text with no dot gives an empty element body.
		/// </summary>
		private string FormatPassthru(string name, string text)
		{
			if (name.Equals("VisitConfidentialNote"))
			{
				return FormatCurrentUser(name, text);
			}

			if (text.Contains("\","))
				text = text.Replace("\",", "\" "); //Fix to accomodate saved query tags.

			string trimmedText = "";
			int location = text.IndexOf(".") + 1;
			if (location > 0)
				trimmedText = text.Substring(location + 1);

			// The UserDefaultGuid placeholder is replaced only when a medication filter uid is
			// set; otherwise it stays in the output.
			if (trimmedText.Contains("UserDefaultGuid") && uiParameters.MedicationFilterUid != Guid.Empty)
				trimmedText = trimmedText.Replace("UserDefaultGuid", uiParameters.MedicationFilterUid.ToString());

			return "<Field Name=\"" + name + "\" >" + trimmedText + "</Field>";
		}

		/// <summary>
		/// Returns an empty string when no user uid is set. Otherwise it returns a Field element
		/// named after the field, holding the current user's uid.
		/// </summary>
		private string FormatCurrentUser(string name, string text)
		{
			// summary: used to populate confidential notes

			if (uiParameters.UserUid == Guid.Empty)
				return string.Empty;

			return string.Format("<Field Name=\"{0}\">{1}</Field>", name, uiParameters.UserUid);
		}

		/// <summary>
		/// Works on escaped markup, turning escaped newline and tab tags into real characters and
		/// dropping escaped pre tags.
		/// </summary>
		private string ReplaceMarkup(string input)
		{
			string temp = input.Replace("&lt;newline/&gt;", "\n");
			temp = temp.Replace("&lt;tab/&gt;", "\t");

			temp = temp.Replace("&lt;pre&gt;", "");
			temp = temp.Replace("&lt;/pre&gt;", "");

			return temp;
		}

		private string MakeValidXml(string input)
		{
			StringBuilder s = new StringBuilder(input);
			// The ampersand is escaped first, so the entities added afterwards are not escaped a
			// second time. For example, "a<b" becomes "a&lt;b".
			s.Replace("&", "&amp;")
			 .Replace("\"", "&quot;")
			 .Replace("<", "&lt;")
			 .Replace(">", "&gt;")
			 .Replace("'", "&apos;");

			// If the escaped string still holds characters XML does not allow, they are stripped
			// by RemoveInvalidXmlChars before it is returned.
			if (!FrameworkBO.Util.XmlUtilities.IsValidXmlString(s.ToString()))
				return FrameworkBO.Util.XmlUtilities.RemoveInvalidXmlChars(s.ToString());
			else
				return s.ToString();
		}

	}

}
