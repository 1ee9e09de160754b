// Stand-in for TX Text Control (a commercial document engine that cannot be had): the layout of the stand-in's documents — lines broken to the page width with PDFsharp's font metrics (the DejaVu fonts of Debian's fonts-dejavu-core), pages, headers and footers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace TXTextControl
{
    internal sealed class LayoutRun
    {
        internal string Text;
        internal CharFormat Format;
        internal double Width;
        internal PageNumberField Number;
    }

    internal sealed class LayoutLine
    {
        internal int Start;
        internal int Length;
        internal double Height;
        internal double Y;
        internal double Indent;
        internal double ContentWidth;
        internal HorizontalAlignment Alignment;
        internal readonly List<LayoutRun> Runs = new List<LayoutRun>();
        internal Table Table;
        internal int Row = -1;
        internal List<CellLayout> Cells;
        internal Image Image;
        internal int Page;
    }

    internal sealed class CellLayout
    {
        internal TableCell Cell;
        internal double X;
        internal double Width;
        internal List<LayoutLine> Lines;
    }

    /// <summary>A page in points: its body area, and the header and footer it shows.</summary>
    internal sealed class LayoutPage
    {
        internal int Number;
        internal Section Section;
        internal readonly List<LayoutLine> Lines = new List<LayoutLine>();
        internal int Start;
        internal int Length;
        internal double Width;
        internal double Height;
        internal double Left;
        internal double BodyWidth;
        internal double Top;
        internal double Bottom;
        internal HeaderFooter Header;
        internal HeaderFooter Footer;
        internal double HeaderY;
        internal double FooterY;
        internal List<LayoutLine> HeaderLines;
        internal List<LayoutLine> FooterLines;
    }

    internal sealed class DocumentLayout
    {
        internal readonly ServerTextControl Control;
        internal readonly List<LayoutPage> Pages = new List<LayoutPage>();
        internal readonly List<LayoutLine> BodyLines = new List<LayoutLine>();
        private List<Line> lines;

        internal DocumentLayout(ServerTextControl control)
        {
            Control = control;
        }

        internal int PageOf(int position)
        {
            foreach (LayoutPage page in Pages)
                if (position >= page.Start && position < page.Start + page.Length)
                    return page.Number;
            return Pages.Count;
        }

        internal List<Line> Lines()
        {
            if (lines == null)
            {
                lines = new List<Line>();
                string text = Control.Body.Text;
                foreach (LayoutLine l in BodyLines)
                {
                    int start = Math.Min(l.Start, text.Length);
                    int length = Math.Min(l.Length, text.Length - start);
                    string lineText = text.Substring(start, length).Replace("\n", "\r\n");
                    var bounds = new System.Drawing.Rectangle((int)(l.Indent * 20), (int)(l.Y * 20), (int)(l.ContentWidth * 20), (int)(l.Height * 20));
                    lines.Add(new Line(lines.Count + 1, l.Start + 1, l.Length, lineText, bounds));
                }
            }
            return lines;
        }
    }

    internal static class Layout
    {
        /// <summary>Breaks the main text into lines and pages; each section of kind BeginAtNewPage starts a page.</summary>
        internal static DocumentLayout Build(ServerTextControl control)
        {
            var layout = new DocumentLayout(control);
            List<Section> sections = control.Sections.Items();
            TextPart body = control.Body;
            double width = control.PageSize.Width * 0.72;
            double height = control.PageSize.Height * 0.72;
            double left = control.PageMargins.Left * 0.72;
            double right = control.PageMargins.Right * 0.72;
            double top = control.PageMargins.Top * 0.72;
            double bottom = control.PageMargins.Bottom * 0.72;
            double bodyWidth = Math.Max(36, width - left - right);
            LayoutPage page = null;
            double y = 0;
            for (int k = 0; k < sections.Count; k++)
            {
                int from = sections[k].Span.Pos;
                int to = k + 1 < sections.Count ? sections[k + 1].Span.Pos : body.Length;
                if (k > 0 && from >= to)
                    continue;
                List<LayoutLine> lines = Flow(body, from, to, bodyWidth);
                if (page == null || sections[k].Format.BreakKind == SectionBreakKind.BeginAtNewPage)
                {
                    page = NewPage(layout, sections, k, true, width, height, left, bodyWidth, top, bottom);
                    y = page.Top;
                }
                foreach (LayoutLine line in lines)
                {
                    if (page.Lines.Count > 0 && y + line.Height > page.Bottom)
                    {
                        page = NewPage(layout, sections, k, false, width, height, left, bodyWidth, top, bottom);
                        y = page.Top;
                    }
                    line.Y = y;
                    line.Page = page.Number;
                    y += line.Height;
                    page.Lines.Add(line);
                    layout.BodyLines.Add(line);
                }
            }
            foreach (LayoutPage p in layout.Pages)
            {
                if (p.Lines.Count > 0)
                {
                    p.Start = p.Lines[0].Start;
                    p.Length = p.Lines.Sum(l => l.Length);
                }
                else
                    p.Start = p.Section.Span.Pos;
            }
            return layout;
        }

        private static LayoutPage NewPage(DocumentLayout layout, List<Section> sections, int k, bool first,
            double width, double height, double left, double bodyWidth, double top, double bottom)
        {
            var page = new LayoutPage
            {
                Number = layout.Pages.Count + 1,
                Section = sections[k],
                Width = width,
                Height = height,
                Left = left,
                BodyWidth = bodyWidth,
                Header = Effective(sections, k, first, HeaderFooterType.Header, HeaderFooterType.FirstPageHeader),
                Footer = Effective(sections, k, first, HeaderFooterType.Footer, HeaderFooterType.FirstPageFooter)
            };
            page.HeaderY = top * 0.5;
            page.Top = top;
            if (page.Header != null)
            {
                page.HeaderLines = Flow(page.Header.Part, 0, page.Header.Part.Length, bodyWidth);
                page.Top = Math.Max(top, page.HeaderY + page.HeaderLines.Sum(l => l.Height) + 4);
            }
            page.Bottom = height - bottom;
            if (page.Footer != null)
            {
                page.FooterLines = Flow(page.Footer.Part, 0, page.Footer.Part.Length, bodyWidth);
                page.FooterY = height - bottom * 0.5 - page.FooterLines.Sum(l => l.Height);
                page.Bottom = Math.Min(page.Bottom, page.FooterY - 4);
            }
            if (page.Bottom - page.Top < 36)
                page.Bottom = page.Top + 36;
            layout.Pages.Add(page);
            return page;
        }

        /// <summary>
        /// The header or footer a page shows: on the first page of a section its first-page one if it
        /// has one, else the section's own, else that of the nearest section before it.
        /// </summary>
        private static HeaderFooter Effective(List<Section> sections, int k, bool first, HeaderFooterType type, HeaderFooterType firstPageType)
        {
            if (first)
            {
                HeaderFooter firstPage = sections[k].HeadersAndFooters.GetItem(firstPageType);
                if (firstPage != null)
                    return firstPage;
            }
            for (int j = k; j >= 0; j--)
            {
                HeaderFooter own = sections[j].HeadersAndFooters.GetItem(type);
                if (own != null)
                    return own;
            }
            return null;
        }

        /// <summary>Breaks [from, to) of a text into lines of at most width points.</summary>
        internal static List<LayoutLine> Flow(TextPart part, int from, int to, double width)
        {
            var lines = new List<LayoutLine>();
            int i = from;
            while (i < to)
            {
                int end = i;
                while (end < to && part.Chars[end] != '\n')
                    end++;
                bool mark = end < to;
                Paragraph(part, i, end, mark, width, lines);
                i = mark ? end + 1 : end;
            }
            if (lines.Count == 0)
            {
                CharFormat format = from < part.Length ? part.Formats[from] : (part.Length > 0 ? part.Formats[part.Length - 1] : part.DefaultFormat);
                lines.Add(new LayoutLine { Start = from, Length = 0, Height = LineHeight(format), Alignment = format.Alignment });
            }
            return lines;
        }

        private static void Paragraph(TextPart part, int start, int end, bool mark, double width, List<LayoutLine> lines)
        {
            CharFormat paragraph = part.Formats[start];
            double indent = Math.Max(0, paragraph.LeftIndent / 20.0);
            double available = Math.Max(18, width - indent);
            LayoutLine line = NewLine(start, paragraph, indent);
            double x = 0;
            bool afterBlock = false;
            int pos = start;
            while (pos < end)
            {
                char c = part.Chars[pos];
                PageNumberField number = null;
                if (c == TextPart.ObjectChar)
                {
                    object owner = ObjectAt(part, pos);
                    if (owner is Table || owner is Image)
                    {
                        if (line.Runs.Count > 0)
                            Finish(line, pos, x, lines, paragraph);
                        Block(owner, pos, paragraph, indent, width, lines);
                        afterBlock = true;
                        pos++;
                        line = NewLine(pos, paragraph, indent);
                        x = 0;
                        continue;
                    }
                    number = owner as PageNumberField;
                    if (number == null)
                    {
                        pos++;
                        continue;
                    }
                }
                afterBlock = false;
                CharFormat format = part.Formats[pos];
                int tokenEnd = pos + 1;
                if (number == null && c != ' ' && c != '\t')
                {
                    while (tokenEnd < end && part.Chars[tokenEnd] != TextPart.ObjectChar && part.Formats[tokenEnd].SameCharacters(format))
                    {
                        tokenEnd++;
                        if (part.Chars[tokenEnd - 1] == ' ' || part.Chars[tokenEnd - 1] == '\t')
                            break;
                    }
                }
                // A page number field is always measured as the two digits 99, whatever number it
                // shows. TX Text Control lays out the number actually shown, so a three-digit page
                // number can overflow the line here.
                string token = number != null ? "99" : part.Chars.ToString(pos, tokenEnd - pos).Replace("\t", "    ");
                double w = Fonts.Width(token, format);
                if (x + w > available && line.Runs.Count > 0)
                {
                    Finish(line, pos, x, lines, paragraph);
                    line = NewLine(pos, paragraph, indent);
                    x = 0;
                }
                LayoutRun last = line.Runs.LastOrDefault();
                if (number == null && last != null && last.Number == null && last.Format.SameCharacters(format))
                {
                    last.Text += token;
                    last.Width += w;
                }
                else
                    line.Runs.Add(new LayoutRun { Text = token, Format = format, Width = w, Number = number });
                x += w;
                pos = tokenEnd;
            }
            if (line.Runs.Count == 0 && afterBlock)
            {
                if (mark)
                    lines[lines.Count - 1].Length += 1;
                return;
            }
            Finish(line, end + (mark ? 1 : 0), x, lines, paragraph);
        }

        private static LayoutLine NewLine(int start, CharFormat paragraph, double indent)
        {
            return new LayoutLine { Start = start, Indent = indent, Alignment = paragraph.Alignment };
        }

        private static void Finish(LayoutLine line, int next, double width, List<LayoutLine> lines, CharFormat paragraph)
        {
            line.Length = next - line.Start;
            line.ContentWidth = width;
            line.Height = line.Runs.Count > 0 ? line.Runs.Max(r => LineHeight(r.Format)) : LineHeight(paragraph);
            lines.Add(line);
        }

        private static void Block(object owner, int pos, CharFormat paragraph, double indent, double width, List<LayoutLine> lines)
        {
            Image image = owner as Image;
            if (image != null)
            {
                lines.Add(new LayoutLine
                {
                    Start = pos,
                    Length = 1,
                    Image = image,
                    Indent = indent,
                    Alignment = paragraph.Alignment,
                    ContentWidth = image.WidthTwips / 20.0 * image.HorizontalScaling / 100.0,
                    Height = Math.Max(1, image.HeightTwips / 20.0 * image.VerticalScaling / 100.0)
                });
                return;
            }
            Table table = (Table)owner;
            for (int r = 0; r < table.RowList.Count; r++)
            {
                var row = new LayoutLine { Start = pos, Length = r == 0 ? 1 : 0, Table = table, Row = r, Indent = indent, Cells = new List<CellLayout>() };
                double x = 0;
                List<TableCell> cells = table.RowList[r].Cells;
                for (int c = 0; c < cells.Count; c++)
                {
                    double cellWidth = 0;
                    int span = Math.Max(1, cells[c].ColumnSpan);
                    for (int s = c; s < c + span && s < table.ColumnList.Count; s++)
                        cellWidth += Math.Max(1, table.ColumnList[s].Width) / 20.0;
                    if (!cells[c].Merged)
                        row.Cells.Add(new CellLayout { Cell = cells[c], X = x, Width = cellWidth, Lines = Flow(cells[c].Part, 0, cells[c].Part.Length, Math.Max(12, cellWidth - 4)) });
                    x += c < table.ColumnList.Count ? Math.Max(1, table.ColumnList[c].Width) / 20.0 : 0;
                }
                row.ContentWidth = x;
                row.Height = (row.Cells.Count > 0 ? row.Cells.Max(cell => cell.Lines.Sum(l => l.Height)) : LineHeight(null)) + 4;
                lines.Add(row);
            }
        }

        internal static object ObjectAt(TextPart part, int pos)
        {
            Span span = part.Spans.FirstOrDefault(s => s.Kind == SpanKind.Object && s.Pos == pos);
            return span?.Owner;
        }

        internal static double LineHeight(CharFormat format)
        {
            // Line height is simply 1.2 times the font size, not the font's own ascent and descent
            // as in TX Text Control. For example, FontSize 240 twips (12 pt) gives 240 / 20 * 1.2
            // = 14.4 pt, and a null format counts as 200 twips, giving 12 pt.
            return (format != null ? format.FontSize : 200) / 20.0 * 1.2;
        }
    }

    /// <summary>
    /// Fonts for layout and PDF: every family is served by a DejaVu face from
    /// /usr/share/fonts/truetype/dejavu (sans, serif or mono after its name).
    /// </summary>
    internal static class Fonts
    {
        internal static readonly object Sync = new object();
        private static readonly Dictionary<string, XFont> cache = new Dictionary<string, XFont>();
        private static readonly Encoding winAnsi = Encoding.GetEncoding(1252);
        private static XGraphics measure;
        private static bool unavailable;

        internal static void EnsureResolver()
        {
            lock (Sync)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        /// <summary>
        /// Any font name not matched below, such as Arial or Calibri, falls to DejaVu Sans. Widths
        /// and line breaks therefore differ from TX Text Control, which measures with the named
        /// font itself.
        /// </summary>
        internal static string Family(string fontName)
        {
            string name = (fontName ?? string.Empty).ToLowerInvariant();
            if (name.Contains("courier") || name.Contains("mono") || name.Contains("consolas"))
                return "DejaVu Sans Mono";
            if (name.Contains("times") || name.Contains("serif") && !name.Contains("sans") || name.Contains("georgia") || name.Contains("garamond") || name.Contains("cambria"))
                return "DejaVu Serif";
            return "DejaVu Sans";
        }

        internal static XFont Get(CharFormat format, bool unicode)
        {
            string family = Family(format.FontName);
            double size = Math.Max(1, format.FontSize / 20.0);
            string key = family + "|" + size + "|" + format.Bold + "|" + format.Italic + "|" + unicode;
            lock (Sync)
            {
                XFont font;
                if (!cache.TryGetValue(key, out font))
                {
                    EnsureResolver();
                    XFontStyleEx style = XFontStyleEx.Regular;
                    if (format.Bold)
                        style |= XFontStyleEx.Bold;
                    if (format.Italic)
                        style |= XFontStyleEx.Italic;
                    font = new XFont(family, size, style, new XPdfFontOptions(unicode ? PdfFontEncoding.Unicode : PdfFontEncoding.WinAnsi));
                    cache[key] = font;
                }
                return font;
            }
        }

        /// <summary>The width in points; an estimate when the fonts cannot be read.</summary>
        internal static double Width(string text, CharFormat format)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            if (!unavailable)
            {
                try
                {
                    lock (Sync)
                    {
                        if (measure == null)
                            measure = XGraphics.CreateMeasureContext(new XSize(10000, 10000), XGraphicsUnit.Point, XPageDirection.Downwards);
                        string shown = Shown(text);
                        return measure.MeasureString(shown, Get(format, !IsWinAnsi(shown))).Width;
                    }
                }
                catch (Exception)
                {
                    unavailable = true;
                }
            }
            // This fallback is used once any measurement has thrown; after that the flag stays set
            // for the whole process, so no later call tries the fonts again. Each character counts
            // as half the font size. For example, 10 characters at FontSize 240 twips give 10 *
            // 240 / 20 * 0.5 = 60 pt. TX Text Control always measures with real font metrics.
            return text.Length * format.FontSize / 20.0 * 0.5;
        }

        /// <summary>The text as drawn: characters beyond the fonts' plane (such as 🔘) as ◉, tabs as spaces.</summary>
        internal static string Shown(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    sb.Append('\u25C9');
                    i++;
                }
                else if (char.IsSurrogate(c))
                    sb.Append('\u25C9');
                else if (c == '\t')
                    sb.Append("    ");
                else if (c != '\n' && c != TextPart.ObjectChar)
                    sb.Append(c);
            }
            return sb.ToString();
        }

        internal static bool IsWinAnsi(string text)
        {
            return winAnsi.GetString(winAnsi.GetBytes(text)) == text;
        }
    }

    internal sealed class DejaVuFontResolver : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string name = familyName ?? string.Empty;
            bool serif = name.Contains("Serif");
            string face = name.Contains("Mono") ? "DejaVuSansMono" : (serif ? "DejaVuSerif" : "DejaVuSans");
            if (isBold && isItalic)
                face += serif ? "-BoldItalic" : "-BoldOblique";
            else if (isBold)
                face += "-Bold";
            else if (isItalic)
                face += serif ? "-Italic" : "-Oblique";
            return new FontResolverInfo(face);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
        }
    }
}
