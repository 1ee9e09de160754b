/*
 * Fills the text fields of a TX Text Control document from XML data nodes, adds index and
 * hyperlink entries, and lays out tables. InsertField picks a handler from the node's attributes
 * and child elements and from the parameter markup held in the field's Name, such as Layout="...".
 * Most Prepare* handlers write the field's value between InsertBorderText Preceed and Succeed
 * calls, and skip the border text when nothing is written. BuildIndex reads and clears instance
 * state (targetFieldIds with its parallel lists, indexRequests, linksOffset, linksLength) that
 * other code fills before it runs. InsertMultipleTables advances the shared idOffset and
 * lastTableID counters, so the table ids it uses depend on earlier calls.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using FrameworkBO.FormattingTemplates.TXTextControlServices;
using cyviRix.Framework.RTF;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using Microsoft.Ink;
using Neo.Core;
using TXTextControl;
using static FrameworkBO.FormattingTemplates.TXTextControlUtil;

namespace FrameworkBO.FormattingTemplates;

public partial class TemplateInterpreter
{
    /// <summary>
    /// Returns the text after desired plus two characters up to the next double quote, which skips
    /// an `="` pair. For input `X Name="abc"` and desired "Name", the match is at 2, so the start
    /// is 2+4+2=8 and the end quote is at 11, giving "abc". It returns "" when desired is missing,
    /// when its first match is at index 0, or when no closing quote follows.
    /// </summary>
    private string IsolateFieldValue(string input, string desired)
    {
        string result = "";

        if (input.Contains(desired))
        {
            int start = input.IndexOf(desired);
            if (start > 0)
            {
                start += desired.Length + 2;
                int end = input.IndexOf("\"", start);
                if (end > 0)
                {
                    result = input.Substring(start, end - start);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Maps type names to template GUIDs. The source is either the ExpectedTypes attribute or, when
    /// that is empty, every attribute whose name ends in "Guid". Because Dictionary.Add is used, a
    /// repeated type name throws ArgumentException.
    /// </summary>
    private Dictionary<string, Guid> PrepareTypeMapping(XElement eField, Guid defaultTemplateUid)
    {
        Dictionary<string, Guid> typeMapping = new Dictionary<string, Guid>();
        string types = XUtil.GetAttributeValue(eField, "ExpectedTypes");
        if (!string.IsNullOrEmpty(types))
        {
            // ExpectedTypes is a comma list of "type;guid" or "type" entries. For "Note;g+x,Task",
            // Note maps to g (only the part before '+' is used) and Task maps to
            // defaultTemplateUid. An entry with more than one ';' is skipped.
            string[] pairs = types.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (pairs.Length > 0)
            {
                foreach (string pair in pairs)
                {
                    string[] items = pair.Split(';');
                    if (items.Length == 2)
                    {
                        var subItems = items[1].Split(new char[] { '+' });
                        if (subItems.Length > 0)
                        {
                            // new Guid throws FormatException when the text before '+' is not a
                            // GUID.
                            typeMapping.Add(items[0], new Guid(subItems[0]));
                        }
                    }
                    else if (items.Length == 1)
                    {
                        typeMapping.Add(items[0], defaultTemplateUid);
                    }
                }
            }
        }
        else
        {
            var childXAttributes = eField.Attributes().Where(x => x.Name.LocalName.EndsWith("Guid"));
            if (childXAttributes != null)
            {
                foreach (var childXAttribute in childXAttributes)
                {
                    if (string.IsNullOrEmpty(childXAttribute.Value))
                    {
                        // The key drops the 4-character "Guid" suffix, so an attribute
                        // PatientGuid="" maps "Patient" to the default template.
                        typeMapping.Add(childXAttribute.Name.LocalName.Substring(0, childXAttribute.Name.LocalName.Length - 4), defaultTemplateUid);
                    }
                    else
                    {
                        // A non-empty value that is not a GUID makes Guid.Parse throw.
                        typeMapping.Add(childXAttribute.Name.LocalName.Substring(0, childXAttribute.Name.LocalName.Length - 4), Guid.Parse(childXAttribute.Value));
                    }
                }
            }
        }

        return typeMapping;
    }

    private void SetupTemplateParameters(XElement parms, ITextControl textControl)
    {
        // Without an AssessmentFormUid attribute, the field becomes Guid.Empty.
        assessmentFormUid = XUtil.GetAttributeValue<Guid>(parms, "AssessmentFormUid", new Guid());
        XElement margins = parms.Element("Margins");
        if (margins != null)
        {
            // Each margin is set only when its attribute is present, so a missing Top or Bottom
            // keeps the control's current margin.
            if (XUtil.HasAttribute(margins, "Top"))
            {
                textControl.PageMargins.Top = XUtil.GetAttributeValue(margins, "Top", 0.0);
            }
            if (XUtil.HasAttribute(margins, "Bottom"))
            {
                textControl.PageMargins.Bottom = XUtil.GetAttributeValue(margins, "Bottom", 0.0);
            }
        }
    }

    /// <summary>
    /// Works in three passes: it links pending target fields, then adds a link for each requested
    /// index entry whose field has been filled, then styles every document link. It returns at once
    /// when nothing is pending.
    /// </summary>
    private void BuildIndex(ITextControl textControl, XElement rootObject, string contentSource)
    {
        if (indexRequests.Count == 0 && targetFieldIds.Count == 0)
        {
            return;
        }

        if (targetFieldIds.Count > 0)
        {
            List<int> removals = new List<int>();
            // targetFieldIds, hyperlinkText, targetText and linkLocation are parallel lists: entry
            // i of each describes the same link, so all four need at least as many items as
            // targetFieldIds.
            for (int i = 0; i < targetFieldIds.Count; i++)
            {
                var field = textControl.TextFields.GetItem(targetFieldIds[i]);

                // Searches backwards from the field's start for the link text, with trailing
                // whitespace removed.
                int start = textControl.Find(hyperlinkText[i].TrimEnd(), field.Start, FindOptions.Reverse);

                textControl.InputPosition = new InputPosition(start);
                DocumentTarget hyperLink = new DocumentTarget(targetText[i]);
                // Adding a target fails while one already occupies the position, so the input
                // position moves forward one character at a time until Add succeeds.
                while (!textControl.DocumentTargets.Add(hyperLink))
                {
                    textControl.InputPosition = new InputPosition(textControl.InputPosition.TextPosition + 1);
                }
               
                textControl.InputPosition = new InputPosition(linkLocation[i]);

                DocumentLink dlink = new DocumentLink(hyperlinkText[i], hyperLink);
                textControl.DocumentLinks.Add(dlink);

                // Ids are collected and removed after the loop, because removing them inside it
                // would shift the index i that the parallel lists depend on. List.Remove drops
                // only the first occurrence of each id.
                removals.Add(targetFieldIds[i]);
            }

            foreach (var removeData in removals)
            {
                targetFieldIds.Remove(removeData);
            }
        }

        using (var fields = textControl.TextFields.GetEnumerator())
        {
            while (fields.MoveNext())
            {
                var field = (TextField)fields.Current;

                if (!string.IsNullOrWhiteSpace(field.Name))
                {
                    FieldInfo fi = new FieldInfo(field);
                    string name = fi.Name;
                    string fieldName;
                    // Field names that already have the "[[...]]" form are used as keys as they
                    // stand. Others become "[[source.name]]", e.g. contentSource "Visit" and name
                    // "Notes" give "[[Visit.Notes]]".
                    if (field.Name.StartsWith("[["))
                    {
                        fieldName = field.Name;
                    }
                    else
                    {
                        fieldName = "[[" + contentSource + "." + name + "]]";
                    }
                    // A link is made only when the field still exists in indexRequests, has
                    // non-blank text, and no longer shows its own key (the placeholder has been
                    // replaced).
                    if (!fieldName.Equals(field.Text) && indexRequests.ContainsKey(fieldName) && field.Text.Trim().Length > 0)
                    {
                        string succeedText = "";

                        string control = field.Name;
                        int start = control.IndexOf("PreceedText=");
                        if (start >= 0)
                        {
                            // Skipping 13 characters passes both "PreceedText=" (12 characters)
                            // and its opening quote, so `PreceedText="Notes"` yields "Notes".
                            // PreceedText takes priority over SucceedText when both are present.
                            start += 13;
                            int end = control.IndexOf("\"", start);
                            if (end > start)
                            {
                                succeedText = control.Substring(start, end - start);
                            }
                        }

                        if (succeedText.Length < 1)
                        {
                            start = control.IndexOf("SucceedText=");
                            if (start >= 0)
                            {
                                // "SucceedText=" is also 12 characters, so adding 13 skips the
                                // opening quote here too.
                                start += 13;
                                int end = control.IndexOf("\"", start);
                                if (end > start)
                                {
                                    succeedText = control.Substring(start, end - start);
                                }
                            }
                        }

                        // With neither attribute, the label is the field name with a trailing
                        // "Table" (5 characters) or "Collection" (10 characters) removed, e.g.
                        // "MedicationTable" becomes "Medication".
                        if (succeedText.Length < 1)
                        {
                            succeedText = name;
                            if (name.EndsWith("Table"))
                            {
                                succeedText = name.Substring(0, name.Length - 5);
                            }
                            else if (name.EndsWith("Collection"))
                            {
                                succeedText = name.Substring(0, name.Length - 10);
                            }
                        }
                        // The newline puts each index link on its own line.
                        succeedText = succeedText + "\n";

                        textControl.Select(field.Start - 1, 0);

                        DocumentTarget dt = new DocumentTarget(field.Name);
                        textControl.DocumentTargets.Add(dt);

                        // Links are written one after another from linksOffset + linksLength. For
                        // a first label "Notes\n" (6 characters) at 0+0, linksLength becomes 6 and
                        // linksOffset 1, so the next link goes at 7.
                        textControl.InputPosition = new InputPosition(linksOffset + linksLength);
                        linksLength = linksLength + succeedText.Length;
                        DocumentLink dl = new DocumentLink(succeedText, dt);
                        textControl.DocumentLinks.Add(dl);
                        linksOffset = linksOffset + 1;

                        // Removing the request means each index key gets at most one link, taken
                        // from the first matching field.
                        indexRequests.Remove(fieldName);
                    }
                }
            }
        }

        // Styles every link in the document, including those added by the first pass and any that
        // were already there, with blue text and a dotted underline.
        using (var links = textControl.DocumentLinks.GetEnumerator())
        {
            while (links.MoveNext())
            {
                var link = (DocumentLink)links.Current;
                textControl.Selection.Start = link.Start - 1;
                textControl.Selection.Length = link.Length;
                textControl.Selection.ForeColor = Color.Blue;
                textControl.Selection.Underline = TXTextControl.FontUnderlineStyle.SingleDot;
            }
        }
    }

    /// <summary>
    /// Picks exactly one rendering path for the node, in a fixed order: encoded content first, then
    /// binary attachments, HTML, SubNode, layout-specific forms, ControlProcedureUnits, hyperlinks,
    /// plain text, and finally the default.
    /// </summary>
    private void InsertField(
        XElement node,
        TextField field,
        ITextControl textControl)
    {
        XAttribute encoded = node.Attribute("Encoded");
        XAttribute binaryFile = node.Attribute("BinaryFile");
        XAttribute html = node.Attribute("HTML");
        XElement fl = node.Element("FormattedList");
        XElement ft = node.Element("FormattedText");
        XElement ts = node.Element("Tables");
        XAttribute inkUid = node.Attribute("GraphicNoteUid");
        XAttribute sg = node.Attribute("SelectedGuid");
        XAttribute mv = node.Attribute("MappedValue");
        XAttribute hyperLink = node.Attribute(HYPERLINK);

        // Encoded content is loaded into the document itself rather than set as field text. The
        // field text is cleared afterwards, except when the clipboard path fails.
        if (encoded != null && encoded.Value.ToLower() == "true")
        {
            XAttribute formatAttribute = node.Attribute("Format");
            string format = "";

            if (formatAttribute != null)
            {
                format = formatAttribute.Value.ToLower();
            }

            if (format == "rtf")
            {
                // The RTF path selects one character starting two before field.Start, while the
                // image path starts one before it.
                textControl.Select(field.Start - 2, 1);
                if (inkUid == null)
                {
                    string rtfcontent = node.Value;

                    // Metafile images are rebuilt only when the RTF contains "BitmapSize:" and
                    // both DPI values are known. A zero DPI leaves the RTF as it is.
                    if (rtfcontent.Contains("BitmapSize:") && uiParameters.xDPI != 0 && uiParameters.yDPI != 0)
                    {
                        rtfcontent = RtfHelper.RecreateMetaFile8(rtfcontent, uiParameters.xDPI, uiParameters.yDPI, localContext);
                    }

                    textControl.Selection.Load(rtfcontent, StringStreamType.RichTextFormat);
                }
                else
                {
                    byte[] imageOnly;
                    Guid gn;
                    string rtfFilePortion;

                    // For ink, the RTF is split into image bytes, a graphic-note GUID and the
                    // remaining RTF. The note's ink is drawn onto the image and loaded as RTF
                    // after that remainder. When the split fails, nothing is loaded.
                    if (RTF.GetInkFromRtf(node.Value, out imageOnly, out gn, out rtfFilePortion))
                    {
                        ListGraphicNote lgn = new ListGraphicNoteFactory(localContext).FindObject(gn);

                        using (System.Drawing.Image image = CombineImageAndInk(null, lgn, imageOnly))
                        {
                            var combinedString = ImageToRTFString(image);
                            if (rtfFilePortion != null && rtfFilePortion.Length > 0)
                            {
                                textControl.Selection.Load(rtfFilePortion + combinedString, StringStreamType.RichTextFormat);
                            }
                            else
                            {
                                textControl.Selection.Load(combinedString, StringStreamType.RichTextFormat);
                            }
                        }
                    }
                }
            }
            else if (format == "image" || format == "bitmap" || format == "ink")
            {
                textControl.Select(field.Start - 1, 1);

                TextToImageIntoField(node.Value, format, textControl, field);
            }
            else
            {
                // Any other format goes through the clipboard. On failure the field shows an error
                // message with the time, and the method returns before the field text is cleared,
                // so the message stays visible.
                if (!ByteArrayToClipboard(node.Value,
                        InkClipboardFormats.Bitmap, format))
                {
                    field.Text = "Unable to render ink.  Call Support.  Error posted to Client Log.  " +
                                 DateTime.Now.ToLongTimeString();
                    return;
                }

                {
                    IDataObject x = Clipboard.GetDataObject();
                    if (x.GetDataPresent(DataFormats.Bitmap))
                    {
                        textControl.Select(field.Start, field.Length);
                        try
                        {
                            //this is not supported in the server control
                            if (textControl.IsServerTextControl == false)
                            {
                                textControl.Paste(TXTextControl.ClipboardFormat
                                    .MSWord);
                            }
                        }
                        catch (System.Exception)
                        {
                            Logging.LogMessage(Logging.MyAppLogger, "TemplateInterpreter:  clipboard failure.", null);
                        }
                    } 
                    else if (textControl.IsServerTextControl == false)
                    {
                        textControl.Paste();
                    }
                }
            }

            field.Text = string.Empty;
            return;
        }

        // Binary content is handled only when the element itself is named AttachmentContent.
        if (binaryFile != null && binaryFile.Value.ToLower() == "true" && node.Name == "AttachmentContent") 
        {
            InsertAttachmentContent(node, field, textControl);
            return;
        }

        if (html != null && html.Value.ToLower() == "true")
        {
            InsertHTMLContent(node, field, textControl);
            return;
        }

        if (field.Name.Contains("SubNode=\""))
        {
            // Adding 9 skips `SubNode="`, so `SubNode="Summary"` selects the child element
            // Summary. A node with no child elements leaves the field untouched.
            int start = field.Name.IndexOf("SubNode=\"") + 9;
            int end = field.Name.IndexOf("\"", start);
            if (node.HasElements)
            {
                string firstPart = field.Name.Substring(start, end - start);
                var text = node.Element(firstPart);

                if (text != null)
                {
                    PrepareFieldText(textControl, field, text);
                }
                else
                {
                    InsertDefault(field, textControl);
                }
            }
        }
        else if (field.Name.Contains("Layout=\"List\"") && fl != null)
        {
            PrepareFieldText(textControl, field, fl);
        }
        else if (field.Name.Contains("Layout=\"Text\""))
        {
            if (ft != null)
            {
                PrepareFieldText(textControl, field, ft);
            }
            else
            {
                //see if we can use the list to get the data.  We may have comments...
                var list = node.Element("List");
                if (list != null)
                {
                    var items = list.Elements("Item");
                    if (items != null && items.Count() > 0)
                    {
                        // Item values are joined with "; ", so items "a" and "b" give "a; b". An
                        // empty List falls back to the node's own text.
                        StringBuilder targetList = new StringBuilder();

                        foreach (var item in items)
                        {
                            if (targetList.Length > 0)
                            {
                                targetList.Append("; ");
                            }

                            targetList.Append(item.Value);
                        }

                        PrepareFieldText(textControl, field, targetList.ToString());
                    }
                    else
                    {
                        PrepareFieldText(textControl, field, node);
                    }
                }
                else
                {
                    PrepareFieldText(textControl, field, node);
                }
            }
        }
        else if (field.Name.Contains("BusinessObjectType") && field.Name.Contains("Guid"))
        {
            if (field.Name.Contains("Layout=\"CheckedBox\""))
            {
                PrepareCheckBoxText(textControl, field, sg);
            }
            else if (field.Name.Contains("Layout=\"Mapped\""))
            {
                if (mv != null)
                {
                    PrepareMappedFieldText(textControl, field, mv);
                }
                else
                {
                    InsertDefault(field, textControl);
                }
            }
        }
        else if (field.Name.Contains("Layout=\"CheckedBox\"") || field.Name.Contains("Layout=\"Mapped\""))
        {
            PrepareUnmappedCheckboxText(textControl, field, node);
        }
        else if (field.Name.Contains("Layout=\"GroupBox\"") && field.Name.Contains("ControlsToPrint=\"RadioButton\""))
        {
            PrepareUnmappedRadioButtonText(textControl, field, node);
        }
        else if (field.Name == "ControlProcedureUnits")
        {
            PrepareControlProcedureUnits(textControl, field, node);
        }
        else if (!string.IsNullOrEmpty(hyperLink?.Value))
        {
            PrepareHyperLink(textControl, field, node);
        }
        else if (node != null && !string.IsNullOrEmpty(node.Value))
        {
            PrepareFieldText(textControl, field, node);
        }
        else
        {
            InsertDefault(field, textControl);
        }
    }

    /// <summary>
    /// Parses the node's text as XML and writes up to three parts in order: the FindTextControl
    /// value, the NumericUpDown value, and a non-empty Note in parentheses. For example, values "5"
    /// and "mg" with note "x" lead to calls with " 5", " mg" and " (x)".
    /// </summary>
    private void PrepareControlProcedureUnits(ITextControl textControl, TextField field, XElement node)
    {
        FieldInfo fi = new FieldInfo(field);
        InsertBorderText(BorderTextType.Preceed, fi, textControl);

        XElement control = XUtil.TryParse(node.Value, true, (IWin32Window)null);

        // The parts are read only when the first child node of the parsed XML is named
        // ControlProcedureUnits. Otherwise only the border text is written.
        if (((XElement)control.FirstNode).Name.LocalName == "ControlProcedureUnits")
        {
            XElement txtCtrl = control.Element("FindTextControl");
            if (txtCtrl != null)
            {
                SetFieldText(textControl, field, $" {XUtil.GetAttributeValue(txtCtrl, "Value")}");
            }

            txtCtrl = control.Element("NumericUpDown");
            if (txtCtrl != null)
            {
                SetFieldText(textControl, field, $" {XUtil.GetAttributeValue(txtCtrl, "Value")}");
            }

            txtCtrl = control.Element("Note");
            if (txtCtrl != null)
            {
                string note = XUtil.GetAttributeValue(txtCtrl, "Value");
                if (!string.IsNullOrEmpty(note))
                {
                    SetFieldText(textControl, field, $" ({note})");
                }
            }
        }

        InsertBorderText(BorderTextType.Succeed, fi, textControl);
    }

    private void PrepareHyperLink(ITextControl textControl, TextField field, XElement node)
    {

        string fieldText = node.Value;
        string link = node.Attribute(HYPERLINK)?.Value;
        // Selects the whole field before the formatting service inserts the link text and address.
        textControl.Select(field.Start, field.Length);

        _txTextControlFormattingService.InsertHyperLink(textControl, fieldText, link);
    }

    /// <summary>
    /// Writes the node's value, shaped by the field's FormatString parameter. When the value equals
    /// SuppressIf (ignoring case), nothing is written, not even border text.
    /// </summary>
    private void PrepareFieldText(ITextControl textControl, TextField field, XElement node)
    {
        FieldInfo fi = new FieldInfo(field);
        if (String.Compare(node.Value, XUtil.GetAttributeValue(fi.Parameters, "SuppressIf"), true) == 0)
        {
            return;
        }

        InsertBorderText(BorderTextType.Preceed, fi, textControl);
        string format = XUtil.GetAttributeValue(fi.Parameters, "FormatString");
        if (string.IsNullOrEmpty(format))
        {
            string s;
            // Without a format, a leaf node gives its trimmed text. A node with children gives the
            // untrimmed text of the first descendant that has no Format attribute, or the node's
            // trimmed text when every descendant has one.
            if (!node.Descendants().Any())
            {
                s = node.Value.TrimEnd();
            }
            else
            {
                s = node.Descendants().FirstOrDefault(x => x.Attribute("Format") == null)?.Value ?? node.Value.TrimEnd();
            }
            string targetString = s;
            SetFieldText(textControl, field, targetString);
        }
        else if (format.StartsWith("F"))
        {
            // Formats starting with "F" are numeric: "3.14159" with "F2" gives "3.14".
            // decimal.Parse throws on text that is not a number.
            decimal d = decimal.Parse(node.Value);
            string s = d.ToString(format);
            SetFieldText(textControl, field, s);
        }
        else if (format.StartsWith("M/d"))
        {
            DateTime temp;
            // Date formats accept only values in exact yyyy-MM-dd form. Any other value writes no
            // field text, but the border text is still written.
            if (DateTime.TryParseExact(node.Value, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out temp))
            {
                string ss = temp.ToString(format);
                SetFieldText(textControl, field, ss);
            }
        }
        else
        {
          // Any other format string is ignored and the raw value is written.
          SetFieldText(textControl, field, node.Value);
        }
        
        InsertBorderText(BorderTextType.Succeed, fi, textControl);
    }

    private void PrepareFieldText(ITextControl textControl, TextField field, string text)
    {
        FieldInfo fi = new FieldInfo(field);
        // Unlike the XElement overload, suppression applies only when SuppressIf has a non-empty
        // value.
        string suppressText = XUtil.GetAttributeValue(fi.Parameters, "SuppressIf");
        if (!string.IsNullOrEmpty(suppressText) && string.Compare(text, suppressText, true) == 0)
        {
            return;
        }

        InsertBorderText(BorderTextType.Preceed, fi, textControl);
        SetFieldText(textControl, field, text);
        InsertBorderText(BorderTextType.Succeed, fi, textControl);
    }

    /// <summary>
    /// Sets a check symbol followed by a space. The field is checked when its Name contains the
    /// selected GUID text, and NegativeTest="True" inverts the result. With no selection, the field
    /// is always unchecked, whatever NegativeTest says.
    /// </summary>
    private void PrepareCheckBoxText(ITextControl textControl, TextField field, XAttribute selectedGuid)
    {
        FieldInfo fi = new FieldInfo(field);

        InsertBorderText(BorderTextType.Preceed, fi, textControl);

        if (selectedGuid != null && selectedGuid.Value.Length > 0)
        {
            if (field.Name.Contains(selectedGuid.Value))
            {
                if (field.Name.Contains("NegativeTest=\"True\""))
                {
                    field.Text = UNCHECKED + " ";
                }
                else
                {
                    field.Text = CHECKED + " ";
                }
            }
            else
            {
                if (field.Name.Contains("NegativeTest=\"True\""))
                {
                    field.Text = CHECKED + " ";
                }
                else
                {
                    field.Text = UNCHECKED + " ";
                }
            }
        }
        else
        {
            field.Text = UNCHECKED + " ";
        }

        InsertBorderText(BorderTextType.Succeed, fi, textControl);
    }

    private void PrepareMappedFieldText(ITextControl textControl, TextField field, XAttribute node)
    {
        FieldInfo fi = new FieldInfo(field);
        InsertBorderText(BorderTextType.Preceed, fi, textControl);

        // MappedValue holds "guid,text" pairs separated by ';'. With "g1,Yes;g2,No" and the
        // field's Guid parameter g2, the text after the comma that follows g2, up to the next ';'
        // or the end, is written: "No".
        Guid guidToLookup = XUtil.GetAttributeValue<Guid>(fi.Parameters, "Guid", new Guid());
        string target = node.Value;
        // The match is made against Guid.ToString(), i.e. the hyphenated "D" form. When there is
        // no match or no comma, only the border text is written.
        int index = target.IndexOf(guidToLookup.ToString());
        if (index >= 0)
        {
            index = target.IndexOf(",", index);
            if (index > 0)
            {
                index++;
                int end = target.IndexOf(";", index);
                if (end < 0)
                {
                    end = target.Length;
                }

                SetFieldText(textControl, field, target.Substring(index, end - index));
            }
        }

        InsertBorderText(BorderTextType.Succeed, fi, textControl);
    }

    private void PrepareUnmappedCheckboxText(ITextControl textControl, TextField field, XElement node)
    {
        FieldInfo fi = new FieldInfo(field);
        string template = XUtil.GetAttributeValue(fi.Parameters, "Layout");
        string sourceValue = string.Empty;

        StringBuilder output = new StringBuilder();

        // For the CheckedBox layout (compared ignoring case), any value containing "true" in any
        // case counts as checked, e.g. "IsTrue". An empty or missing value gives unchecked.
        if (string.Compare(template, "CheckedBox", true) == 0)
        {
            if (node != null && !string.IsNullOrEmpty(node.Value))
            {
                if (node.Value.ToLower().Contains("true"))
                {
                    sourceValue = CHECKED;
                }
                else
                {
                    sourceValue = UNCHECKED;
                }
            }
            else
            {
                sourceValue = UNCHECKED;
            }
        }
        else
        {
            // For other layouts, exactly "true" or "false" (in any case) becomes a check symbol,
            // and any other text is written as it stands. An empty value writes nothing, border
            // text included.
            if (node != null && !string.IsNullOrEmpty(node.Value))
            {
                if (node.Value != null && (node.Value.ToLower() == "true" || node.Value.ToLower() == "false"))
                {
                    if (node.Value.ToLower() == "true")
                    {
                        sourceValue = CHECKED;
                    }
                    else
                    {
                        sourceValue = UNCHECKED;
                    }
                }
                else
                {
                    sourceValue = node.Value;
                }
            }
        }

        if (!string.IsNullOrEmpty(sourceValue))
        {
            InsertBorderText(BorderTextType.Preceed, fi, textControl);
            SetFieldText(textControl, field, string.Format("{0} ", sourceValue));
            InsertBorderText(BorderTextType.Succeed, fi, textControl);
        }
    }

    private void PrepareUnmappedRadioButtonText(ITextControl textControl, TextField field, XElement node)
    {
        // A null, empty or whitespace value writes nothing. Otherwise the value is followed by a
        // space and the selected-radio marker.
        string value = node?.Value;
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        FieldInfo fi = new FieldInfo(field);
        InsertBorderText(BorderTextType.Preceed, fi, textControl);
        SetFieldText(textControl, field, $"{value} {SELECTED_RADIO_BUTTON}");
        InsertBorderText(BorderTextType.Succeed, fi, textControl);
    }

    /// <summary>
    /// Custom="true" (in any case) always uses the custom layout. Otherwise a table needs at least
    /// one header and one row. More than five headers are split over several tables unless a Single
    /// attribute is present, and the presence of Single, whatever its value, is passed on.
    /// </summary>
    private void InsertTable(ITextControl textControl, XElement node, TextField field)
    {
        XElement[] headers = node.Elements("Header").ToArray();
        IEnumerable<XElement> rows = node.Elements("Row");

        XAttribute singleTable = node.Attribute("Single");

        string customFormat = node.Attribute("Custom")?.Value;
        if (customFormat?.ToLower() == "true")
        {
            InsertCustomTable(textControl, node, field, headers, rows);
        }
        else if (headers.Count() > 0 && rows.Count() > 0)
        {
            if (headers.Count() > 5 && singleTable == null)
            {
                InsertMultipleTables(textControl, node, field, headers, rows);
            }
            else
            {
                InsertSingleTable(textControl, node, field, headers, rows, singleTable != null);
            }
        }
    }

    /// <summary>
    /// Splits wide data into tables of up to five columns each, placed one after another at the
    /// field. Each table's id is field.ID + idOffset plus its running count.
    /// </summary>
    private void InsertMultipleTables(ITextControl textControl, XElement node, TextField field,
        XElement[] headers, IEnumerable<XElement> rows)
    {
        int iColumn = 1;
        int iRow = 2;
        int iHeaders = headers.Count();
        InputPosition pasteIP;

        bool colOneNotHeader = XUtil.HasAttribute(node, "ColumnOneNotHeader");
        // When the field has PreceedText, the border text stays and the tables go after the
        // field's text. Otherwise the field text is cleared and the tables start at the field.
        if (field.Name.Contains("PreceedText="))
        {
            FieldInfo fi = new FieldInfo(field);
            InsertBorderText(BorderTextType.Preceed, fi, textControl);
            pasteIP = new InputPosition(field.Start + field.Text.Length);
        }
        else
        {
            field.Text = String.Empty;
            pasteIP = new InputPosition(field.Start);
        }

        textControl.InputPosition = pasteIP;

        int iTableIndex = field.ID + idOffset;
        int maxCol = 5;
        int iOffset = 0;

        if (colOneNotHeader)
        {
            iOffset = 1;
        }

        bool firstTable = true;

        while (iHeaders > 0)
        {
            // Each table has one header row plus one row per data row. If the control refuses a
            // table, the loop stops, but idOffset is still updated.
            bool inserted = textControl.Tables.Add(rows.Count() + 1, maxCol, iTableIndex);
            if (!inserted)
            {
                break;
            }

            Table t = textControl.Tables.GetItem(iTableIndex);
            double defaultWidth = t.Columns.GetItem(1).Width * .90;
            // Every column except the last is set to 90% of the first column's original width.
            for (int j = 1; j < t.Columns.Count; j++)
            {
                t.Columns.GetItem(j).Width = (int)defaultWidth;
            }

            iColumn = 1;

            // With ColumnOneNotHeader, the first header and each row's first column are repeated
            // as column 1 of every table, and iOffset starts at 1 so the loops skip them.
            if (colOneNotHeader)
            {
                XElement header = headers.FirstOrDefault();
                var name = header.Attribute("Name");
                if (name != null)
                {
                    t.Cells.GetItem(1, iColumn).Text = name.Value;
                }

                t.Cells.GetItem(1, iColumn).CellFormat.BackColor = Color.LightGray;
                iColumn++;
            }

            // The loop also stops once the table's columns are full. With a repeated first column
            // that means headers 1 to 4 fill columns 2 to 5 of the first table.
            for (int i = iOffset; i < iOffset + maxCol; i++)
            {
                XElement ch = headers[i];
                if (ch.HasAttributes)
                {
                    var name = ch.Attribute("Name");
                    if (name != null)
                    {
                        t.Cells.GetItem(1, iColumn).Text = name.Value;
                    }

                    t.Cells.GetItem(1, iColumn).CellFormat.BackColor = Color.LightGray;
                }

                iColumn++;
                if (iColumn > t.Columns.Count)
                {
                    break;
                }
            }

            // lastTableID counts every table made here, independently of iTableIndex.
            lastTableID++;

            iRow = 2;
            foreach (XElement row in rows)
            {
                XElement[] columns = row.Elements("Column")?.ToArray();
                if (columns != null)
                {
                    iColumn = 1;

                    if (colOneNotHeader)
                    {
                        XElement column = columns.FirstOrDefault();
                        TableCell tc = t.Cells.GetItem(iRow, iColumn);
                        tc.Text = column.Value;
                        tc.CellFormat.LeftBorderWidth = 1;
                        tc.CellFormat.LeftBorderColor = tableBorder;
                        tc.CellFormat.RightBorderWidth = 1;
                        tc.CellFormat.RightBorderColor = tableBorder;
                        tc.CellFormat.TopBorderWidth = 1;
                        tc.CellFormat.TopBorderColor = tableBorder;
                        tc.CellFormat.BottomBorderWidth = 1;
                        tc.CellFormat.BottomBorderColor = tableBorder;
                        iColumn++;
                    }

                    // Cells are filled only while the row has source columns and the table has
                    // room. Each one gets a 1-unit tableBorder border on all four sides.
                    for (int i = iOffset; i < iOffset + maxCol && i < columns.Count(); i++)
                    {
                        XElement column = columns[i];
                        if (iColumn > headers.Length)
                        {
                            break;
                        }

                        TableCell tc = t.Cells.GetItem(iRow, iColumn);
                        tc.Text = column.Value;
                        tc.CellFormat.LeftBorderWidth = 1;
                        tc.CellFormat.LeftBorderColor = tableBorder;
                        tc.CellFormat.RightBorderWidth = 1;
                        tc.CellFormat.RightBorderColor = tableBorder;
                        tc.CellFormat.TopBorderWidth = 1;
                        tc.CellFormat.TopBorderColor = tableBorder;
                        tc.CellFormat.BottomBorderWidth = 1;
                        tc.CellFormat.BottomBorderColor = tableBorder;
                        iColumn++;
                        if (iColumn > t.Columns.Count)
                        {
                            break;
                        }
                    }
                }

                iRow++;
            }

            iTableIndex++;

            // update the headers
            if (colOneNotHeader)
            {
                // A worked example with a repeated first column and 10 headers: the first table
                // takes header 0 plus 1–4 (5 are used up, iHeaders becomes 5, offset 5). The
                // second takes 0 plus 5–8 (iHeaders becomes 1, maxCol 2), and the third takes 0
                // plus 9.
                if (firstTable)
                {
                    iHeaders -= 5;
                }
                else
                {
                    iHeaders -= 4;
                }
                iOffset += 4;

                if (iHeaders < 5)
                {
                    maxCol = iHeaders + 1;
                }
                firstTable = false;
            }
            else
            {
                // Without a repeated column, 12 headers give tables of headers 0–4 and 5–9, then
                // one with maxCol 2 for headers 10–11, after which iHeaders drops to -3 and the
                // loop ends.
                iHeaders -= 5;
                iOffset += 5;

                if (iHeaders < 5)
                {
                    maxCol = iHeaders;
                }
            }

            // If the input position cannot advance past the table, a line break is added and the
            // position moved onto it, so the next table is placed after this one.
            int cp = textControl.InputPosition.TextPosition + 1;
            textControl.InputPosition = new InputPosition(textControl.InputPosition.TextPosition + 1);
            if (textControl.InputPosition.TextPosition < cp)
            {
                textControl.TextChars.Add(ControlChars.Line);
                textControl.InputPosition = new InputPosition(cp);
            }
        }

        // The next caller's table ids start past the last index used here.
        idOffset = iTableIndex + 1;
    }
}
