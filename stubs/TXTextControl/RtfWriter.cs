// Stand-in for TX Text Control (a commercial document engine that cannot be had): writing a document as RTF — text fields as MERGEFIELD fields, links as HYPERLINK fields, page numbers as PAGE and NUMPAGES fields, tables, PNG and JPEG pictures, sections with their headers and footers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TXTextControl
{
    /// <summary>
    /// Write converts page size and margins from hundredths of an inch to twips (times 14.4). It
    /// then emits each section in turn: a section break before every section after the first, the
    /// section's headers and footers, and the body text from that section's start to the next
    /// section's start. WritePart walks the characters one by one, opening and closing merge-field
    /// and hyperlink groups at span and link-format boundaries, placing bookmarks at targets, and
    /// starting paragraphs at newlines (line breaks inside cells); object characters become tables,
    /// pictures or page-number fields. FontIndex and ColorIndex fill the font and colour tables
    /// while the body is written, so Document can build the header only at the end. The current
    /// field holds the last character format written, so that a run of equal formats is written
    /// once; it is cleared whenever a group opens or closes, because leaving an RTF group restores
    /// the earlier formatting.
    /// </summary>
    internal sealed class RtfWriter
    {
        private readonly StringBuilder body = new StringBuilder();
        private readonly List<string> fonts = new List<string>();
        private readonly List<int> colors = new List<int>();
        private CharFormat current;

        internal static string Write(ServerTextControl control)
        {
            var writer = new RtfWriter();
            writer.body.Append("\\paperw").Append(Twips(control.PageSize.Width))
                .Append("\\paperh").Append(Twips(control.PageSize.Height))
                .Append("\\margl").Append(Twips(control.PageMargins.Left))
                .Append("\\margr").Append(Twips(control.PageMargins.Right))
                .Append("\\margt").Append(Twips(control.PageMargins.Top))
                .Append("\\margb").Append(Twips(control.PageMargins.Bottom)).Append("\r\n");
            List<Section> sections = control.Sections.Items();
            TextPart main = control.Body;
            for (int k = 0; k < sections.Count; k++)
            {
                int from = sections[k].Span.Pos;
                int to = k + 1 < sections.Count ? sections[k + 1].Span.Pos : main.Length;
                if (k > 0)
                {
                    writer.body.Append("\\sect\\sectd").Append(sections[k].Format.BreakKind == SectionBreakKind.BeginAtNewLine ? "\\sbknone" : "\\sbkpage").Append("\r\n");
                    writer.current = null;
                }
                writer.WriteHeaders(sections[k]);
                writer.WritePart(main, from, to, false);
            }
            return writer.Document();
        }

        internal static string WriteRange(TextPart part, int from, int to)
        {
            var writer = new RtfWriter();
            writer.WritePart(part, from, to, false);
            return writer.Document();
        }

        private static string Twips(double hundredthsOfAnInch)
        {
            return ((int)Math.Round(hundredthsOfAnInch * 14.4)).ToString(CultureInfo.InvariantCulture);
        }

        private string Document()
        {
            if (fonts.Count == 0)
                fonts.Add("Arial");
            var sb = new StringBuilder("{\\rtf1\\ansi\\ansicpg1252\\deff0\\uc1{\\fonttbl");
            for (int i = 0; i < fonts.Count; i++)
                sb.Append("{\\f").Append(i).Append("\\fnil\\fcharset0 ").Append(Escape(fonts[i])).Append(";}");
            sb.Append("}{\\colortbl ;");
            foreach (int argb in colors)
            {
                Color c = Color.FromArgb(argb);
                sb.Append("\\red").Append(c.R).Append("\\green").Append(c.G).Append("\\blue").Append(c.B).Append(';');
            }
            sb.Append("}\r\n\\viewkind4").Append(body).Append("}");
            return sb.ToString();
        }

        private void WriteHeaders(Section section)
        {
            foreach (object item in section.HeadersAndFooters)
            {
                HeaderFooter header = (HeaderFooter)item;
                string keyword;
                switch (header.Type)
                {
                    case HeaderFooterType.FirstPageHeader:
                        keyword = "headerf";
                        break;
                    case HeaderFooterType.Footer:
                        keyword = "footer";
                        break;
                    case HeaderFooterType.FirstPageFooter:
                        keyword = "footerf";
                        break;
                    default:
                        keyword = "header";
                        break;
                }
                if (header.Type == HeaderFooterType.FirstPageHeader || header.Type == HeaderFooterType.FirstPageFooter)
                    body.Append("\\titlepg");
                body.Append("{\\").Append(keyword).Append(' ');
                current = null;
                WritePart(header.Part, 0, header.Part.Length, false);
                body.Append("}\r\n");
                current = null;
            }
        }

        private void WritePart(TextPart part, int from, int to, bool inCell)
        {
            List<Span> fields = part.Spans.Where(s => s.Kind == SpanKind.Field && s.Pos >= from && s.End <= to && ((TextField)s.Owner).Name.Length > 0)
                .OrderBy(s => s.Pos).ThenByDescending(s => s.Len).ToList();
            List<Span> targets = part.Spans.Where(s => s.Kind == SpanKind.Target && s.Pos >= from && s.Pos <= to).ToList();
            var open = new Stack<Span>();
            string link = null;
            int paragraphStart = from;
            if (!inCell)
                StartParagraph(from < part.Length ? part.Formats[from] : part.DefaultFormat);
            for (int i = from; i <= to; i++)
            {
                bool boundary = open.Any(s => s.End <= i) || fields.Any(s => s.Pos == i);
                string wanted = i < to ? part.Formats[i].Link : null;
                if (link != null && (boundary || wanted != link))
                {
                    body.Append("}}");
                    current = null;
                    link = null;
                }
                while (open.Count > 0 && open.Peek().End <= i)
                {
                    open.Pop();
                    body.Append("}}");
                    current = null;
                }
                if (i == to)
                    break;
                foreach (Span field in fields.Where(s => s.Pos == i))
                {
                    string name = ((TextField)field.Owner).Name.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    body.Append("{\\field{\\*\\fldinst MERGEFIELD \"").Append(Escape(name)).Append("\"}{\\fldrslt ");
                    current = null;
                    if (field.Len == 0)
                        body.Append("}}");
                    else
                        open.Push(field);
                }
                foreach (Span target in targets.Where(s => s.Pos == i))
                {
                    string name = Escape(((DocumentTarget)target.Owner).TargetName);
                    body.Append("{\\*\\bkmkstart ").Append(name).Append("}{\\*\\bkmkend ").Append(name).Append('}');
                }
                char c = part.Chars[i];
                if (wanted != null && link == null && c != '\n' && c != TextPart.ObjectChar)
                {
                    body.Append("{\\field{\\*\\fldinst HYPERLINK ");
                    if (wanted.StartsWith("#", StringComparison.Ordinal))
                        body.Append("\\\\l \"").Append(Escape(wanted.Substring(1))).Append('"');
                    else
                        body.Append('"').Append(Escape(wanted)).Append('"');
                    body.Append("}{\\fldrslt ");
                    link = wanted;
                }
                if (c == '\n')
                {
                    if (inCell)
                        body.Append("\\line ");
                    else
                    {
                        body.Append("\\par\r\n");
                        StartParagraph(i + 1 < part.Length ? part.Formats[i + 1] : part.Formats[i]);
                        paragraphStart = i + 1;
                    }
                    continue;
                }
                if (c == TextPart.ObjectChar)
                {
                    object owner = Layout.ObjectAt(part, i);
                    if (owner is Table table)
                    {
                        if (inCell)
                            continue;
                        if (i > paragraphStart)
                            body.Append("\\par\r\n");
                        WriteTable(table);
                        StartParagraph(part.Formats[i]);
                        paragraphStart = i + 1;
                    }
                    else if (owner is Image image)
                        WriteImage(image);
                    else if (owner is PageNumberField number)
                    {
                        Format(part.Formats[i]);
                        body.Append("{\\field{\\*\\fldinst ").Append(number.ShowNumberOfPages ? "NUMPAGES" : "PAGE").Append("}{\\fldrslt 1}}");
                    }
                    continue;
                }
                Format(part.Formats[i]);
                Character(c);
            }
            if (link != null)
                body.Append("}}");
            current = null;
        }

        private void StartParagraph(CharFormat format)
        {
            body.Append("\\pard");
            switch (format.Alignment)
            {
                case HorizontalAlignment.Center:
                    body.Append("\\qc");
                    break;
                case HorizontalAlignment.Right:
                    body.Append("\\qr");
                    break;
                default:
                    body.Append("\\ql");
                    break;
            }
            if (format.LeftIndent != 0)
                body.Append("\\li").Append(format.LeftIndent);
            if (format.HangingIndent != 0)
                body.Append("\\fi").Append(-format.HangingIndent);
            body.Append(' ');
            current = null;
        }

        private void Format(CharFormat f)
        {
            if (current != null && current.FontName == f.FontName && current.FontSize == f.FontSize && current.Bold == f.Bold
                && current.Italic == f.Italic && current.Strikeout == f.Strikeout && current.Underline == f.Underline
                && current.ForeColor.ToArgb() == f.ForeColor.ToArgb())
                return;
            body.Append("\\plain\\f").Append(FontIndex(f.FontName)).Append("\\fs").Append(Math.Max(2, f.FontSize / 10));
            if (f.Bold)
                body.Append("\\b");
            if (f.Italic)
                body.Append("\\i");
            switch (f.Underline)
            {
                case FontUnderlineStyle.None:
                    break;
                case FontUnderlineStyle.SingleDot:
                    body.Append("\\uld");
                    break;
                case FontUnderlineStyle.SingleThick:
                    body.Append("\\ulth");
                    break;
                default:
                    body.Append("\\ul");
                    break;
            }
            if (f.Strikeout)
                body.Append("\\strike");
            body.Append("\\cf").Append(ColorIndex(f.ForeColor)).Append(' ');
            current = f;
        }

        private void Character(char c)
        {
            switch (c)
            {
                case '\\':
                    body.Append("\\\\");
                    break;
                case '{':
                    body.Append("\\{");
                    break;
                case '}':
                    body.Append("\\}");
                    break;
                case '\t':
                    body.Append("\\tab ");
                    break;
                default:
                    if (c < ' ')
                        break;
                    if (c < 128)
                        body.Append(c);
                    else
                        body.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                    break;
            }
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (c == '\\' || c == '{' || c == '}')
                    sb.Append('\\').Append(c);
                else if (c >= 128)
                    sb.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                else if (c >= ' ')
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private void WriteTable(Table table)
        {
            foreach (TableRow row in table.RowList)
            {
                body.Append("\\trowd\\trgaph70\\trleft0");
                int x = 0;
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    TableCell cell = row.Cells[c];
                    TableCellFormat format = cell.CellFormat;
                    if (cell.Merged)
                        body.Append("\\clmrg");
                    else if (cell.ColumnSpan > 1)
                        body.Append("\\clmgf");
                    Border("l", format.LeftBorderWidth, format.LeftBorderColor);
                    Border("t", format.TopBorderWidth, format.TopBorderColor);
                    Border("r", format.RightBorderWidth, format.RightBorderColor);
                    Border("b", format.BottomBorderWidth, format.BottomBorderColor);
                    if (!format.BackColor.IsEmpty && format.BackColor.A > 0)
                        body.Append("\\clcbpat").Append(ColorIndex(format.BackColor));
                    x += c < table.ColumnList.Count ? Math.Max(1, table.ColumnList[c].Width) : 1440;
                    body.Append("\\cellx").Append(x);
                }
                body.Append("\r\n");
                foreach (TableCell cell in row.Cells)
                {
                    body.Append("\\pard\\intbl ");
                    current = null;
                    WritePart(cell.Part, 0, cell.Part.Length, true);
                    body.Append("\\cell ");
                    current = null;
                }
                body.Append("\\row\r\n");
            }
        }

        private void Border(string side, int width, Color color)
        {
            if (width > 0)
                body.Append("\\clbrdr").Append(side).Append("\\brdrs\\brdrw").Append(Math.Max(1, width) * 10).Append("\\brdrcf").Append(ColorIndex(color));
        }

        private void WriteImage(Image image)
        {
            if (image.Data == null)
                return;
            body.Append("{\\pict").Append(ImageHeader.IsPng(image.Data) ? "\\pngblip" : "\\jpegblip")
                .Append("\\picw").Append(image.PixelWidth).Append("\\pich").Append(image.PixelHeight)
                .Append("\\picwgoal").Append(image.WidthTwips).Append("\\pichgoal").Append(image.HeightTwips)
                .Append("\\picscalex").Append(image.HorizontalScaling).Append("\\picscaley").Append(image.VerticalScaling).Append("\r\n");
            for (int i = 0; i < image.Data.Length; i++)
            {
                body.Append(image.Data[i].ToString("x2"));
                if (i % 64 == 63)
                    body.Append("\r\n");
            }
            body.Append("}");
            current = null;
        }

        private int FontIndex(string name)
        {
            name = string.IsNullOrEmpty(name) ? "Arial" : name;
            int index = fonts.IndexOf(name);
            if (index < 0)
            {
                fonts.Add(name);
                index = fonts.Count - 1;
            }
            return index;
        }

        private int ColorIndex(Color color)
        {
            int argb = color.IsEmpty ? Color.Black.ToArgb() : color.ToArgb();
            int index = colors.IndexOf(argb);
            if (index < 0)
            {
                colors.Add(argb);
                index = colors.Count - 1;
            }
            return index + 1;
        }
    }
}
