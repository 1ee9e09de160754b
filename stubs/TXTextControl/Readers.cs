// Stand-in for TX Text Control (a commercial document engine that cannot be had): reading documents (RTF, HTML, plain text, the internal format, the text of PDF and .docx files) and writing plain text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace TXTextControl
{
    internal static class DocumentReader
    {
        internal static ParsedDocument Read(string data, StringStreamType type)
        {
            data = data ?? string.Empty;
            switch (type)
            {
                case StringStreamType.RichTextFormat:
                    return data.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal) ? RtfReader.Read(data) : Plain(data);
                case StringStreamType.HTMLFormat:
                    return HtmlReader.Read(data);
                default:
                    return Plain(data);
            }
        }

        internal static ParsedDocument Read(byte[] data, BinaryStreamType type)
        {
            data = data ?? new byte[0];
            switch (type)
            {
                case BinaryStreamType.InternalFormat:
                case BinaryStreamType.InternalUnicodeFormat:
                    // Both internal formats are decoded here as UTF-8 text and passed to the RTF
                    // path, which reads them as plain text when no RTF header starts them. TX Text
                    // Control's internal format is its own binary format, which this stub cannot
                    // read.
                    return Read(Encoding.UTF8.GetString(data), StringStreamType.RichTextFormat);
                case BinaryStreamType.AdobePDF:
                    return PdfText(data);
                case BinaryStreamType.WordprocessingML:
                    return Docx(data);
                default:
                    throw new NotSupportedException("The TX Text Control stand-in does not read " + type + " documents.");
            }
        }

        private static ParsedDocument Plain(string text)
        {
            var document = new ParsedDocument();
            document.Body.Append(TextPart.Normalize(text), new CharFormat());
            return document;
        }

        /// <summary>
        /// The text of a PDF, read by PdfPig: a line for each run of letters drawn on one baseline (top to bottom,
        /// left to right) and a new section (on a new page) for each page after the first.
        /// </summary>
        private static ParsedDocument PdfText(byte[] data)
        {
            var document = new ParsedDocument();
            TextPart body = document.Body;
            var format = new CharFormat();
            using (PdfDocument pdf = PdfDocument.Open(data))
            {
                foreach (var page in pdf.GetPages())
                {
                    if (page.Number > 1)
                    {
                        var section = new ParsedSection();
                        document.Sections.Add(section);
                        body.Spans.Add(new Span(SpanKind.Section, section) { Part = body, Pos = body.Length });
                    }
                    var lines = new List<List<Letter>>();
                    foreach (Letter letter in page.Letters.OrderByDescending(l => l.StartBaseLine.Y))
                    {
                        if (lines.Count == 0 || Math.Abs(lines[lines.Count - 1][0].StartBaseLine.Y - letter.StartBaseLine.Y) > 1)
                            lines.Add(new List<Letter>());
                        lines[lines.Count - 1].Add(letter);
                    }
                    foreach (List<Letter> line in lines)
                        body.Append(string.Concat(line.OrderBy(l => l.StartBaseLine.X).Select(l => l.Value)) + "\n", format);
                }
            }
            return document;
        }

        /// <summary>The paragraphs of a .docx file as plain text.</summary>
        private static ParsedDocument Docx(byte[] data)
        {
            var document = new ParsedDocument();
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            using (var stream = new MemoryStream(data))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = archive.GetEntry("word/document.xml");
                if (entry == null)
                    throw new InvalidDataException("The .docx file has no word/document.xml.");
                XDocument xml;
                using (Stream content = entry.Open())
                    xml = XDocument.Load(content);
                var format = new CharFormat();
                // Only the text of each w:p element is kept, with w:tab and w:br turned into a tab
                // and a line break. Formatting, table structure and pictures are dropped, unlike
                // TX Text Control, which loads .docx documents with their formatting.
                foreach (XElement paragraph in xml.Descendants(w + "p"))
                {
                    var sb = new StringBuilder();
                    foreach (XElement e in paragraph.Descendants())
                    {
                        if (e.Name == w + "t")
                            sb.Append(e.Value);
                        else if (e.Name == w + "tab")
                            sb.Append('\t');
                        else if (e.Name == w + "br")
                            sb.Append('\n');
                    }
                    document.Body.Append(sb.ToString() + "\n", format);
                }
            }
            return document;
        }
    }

    /// <summary>
    /// Reads HTML into a document: paragraphs from block elements and line breaks, bold, italic,
    /// underline, strike-through, fonts, colours and links from elements and styles.
    /// </summary>
    internal static class HtmlReader
    {
        private static readonly HashSet<string> blocks = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "table", "ul", "ol", "blockquote", "center", "pre" };
        private static readonly HashSet<string> hidden = new HashSet<string> { "head", "script", "style", "title" };
        /// <summary>
        /// img counts as an empty element and is skipped, so pictures in HTML are dropped here,
        /// unlike TX Text Control's HTML import, which loads them.
        /// </summary>
        private static readonly HashSet<string> empty = new HashSet<string> { "br", "img", "hr", "meta", "link", "input", "col", "base" };

        internal static ParsedDocument Read(string html)
        {
            var document = new ParsedDocument();
            TextPart body = document.Body;
            var open = new Stack<KeyValuePair<string, CharFormat>>();
            CharFormat format = new CharFormat { FontSize = 240 };
            int hide = 0;
            int pre = 0;
            int i = 0;
            while (i < html.Length)
            {
                if (html[i] != '<')
                {
                    int next = html.IndexOf('<', i);
                    if (next < 0)
                        next = html.Length;
                    if (hide == 0)
                    {
                        string text = WebUtility.HtmlDecode(html.Substring(i, next - i));
                        if (pre == 0)
                        {
                            text = Regex.Replace(text, @"\s+", " ");
                            if (body.Length == 0 || body.Chars[body.Length - 1] == '\n')
                                text = text.TrimStart();
                        }
                        body.Append(TextPart.Normalize(text), format);
                    }
                    i = next;
                    continue;
                }
                if (string.CompareOrdinal(html, i, "<!--", 0, 4) == 0)
                {
                    int close = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    i = close < 0 ? html.Length : close + 3;
                    continue;
                }
                int end = html.IndexOf('>', i);
                if (end < 0)
                    break;
                string tag = html.Substring(i + 1, end - i - 1).Trim();
                i = end + 1;
                if (tag.Length == 0 || tag[0] == '!' || tag[0] == '?')
                    continue;
                bool closing = tag[0] == '/';
                string name = Regex.Match(tag.TrimStart('/'), @"^[A-Za-z0-9]+").Value.ToLowerInvariant();
                if (name.Length == 0)
                    continue;
                if (hidden.Contains(name))
                {
                    hide = Math.Max(0, hide + (closing ? -1 : 1));
                    continue;
                }
                if (name == "br")
                {
                    body.Append("\n", format);
                    continue;
                }
                if (closing)
                {
                    // A closing td or th only adds a tab, and tr ends a paragraph. An HTML table
                    // therefore arrives as lines of tab-separated text rather than as a table, as
                    // TX Text Control would read it.
                    if (name == "td" || name == "th")
                        body.Append("\t", format);
                    if (blocks.Contains(name))
                        EndBlock(body, format);
                    if (name == "pre")
                        pre = Math.Max(0, pre - 1);
                    if (open.Any(o => o.Key == name))
                    {
                        KeyValuePair<string, CharFormat> popped;
                        do
                            popped = open.Pop();
                        while (popped.Key != name);
                        format = popped.Value;
                    }
                    continue;
                }
                if (empty.Contains(name) || tag.EndsWith("/"))
                    continue;
                if (blocks.Contains(name))
                    EndBlock(body, format);
                if (name == "pre")
                    pre++;
                open.Push(new KeyValuePair<string, CharFormat>(name, format));
                format = Apply(name, tag, format);
            }
            return document;
        }

        private static void EndBlock(TextPart body, CharFormat format)
        {
            if (body.Length > 0 && body.Chars[body.Length - 1] != '\n')
                body.Append("\n", format);
        }

        private static CharFormat Apply(string name, string tag, CharFormat format)
        {
            CharFormat f = format.Clone();
            switch (name)
            {
                case "b":
                case "strong":
                    f.Bold = true;
                    break;
                case "i":
                case "em":
                    f.Italic = true;
                    break;
                case "u":
                    f.Underline = FontUnderlineStyle.Single;
                    break;
                case "s":
                case "strike":
                case "del":
                    f.Strikeout = true;
                    break;
                case "a":
                    string href = Attribute(tag, "href");
                    if (!string.IsNullOrEmpty(href))
                        f.Link = WebUtility.HtmlDecode(href);
                    break;
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "h5":
                case "h6":
                    f.Bold = true;
                    f.FontSize = new[] { 480, 360, 280, 240, 200, 160 }[name[1] - '1'];
                    break;
                case "center":
                    f.Alignment = HorizontalAlignment.Center;
                    break;
                case "font":
                    string face = Attribute(tag, "face");
                    if (!string.IsNullOrEmpty(face))
                        f.FontName = face.Split(',')[0].Trim();
                    Color color;
                    if (TryColor(Attribute(tag, "color"), out color))
                        f.ForeColor = color;
                    break;
            }
            string align = Attribute(tag, "align");
            if (!string.IsNullOrEmpty(align))
                f.Alignment = Alignment(align);
            string style = Attribute(tag, "style");
            if (!string.IsNullOrEmpty(style))
            {
                foreach (string declaration in style.Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon < 0)
                        continue;
                    string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                    string value = declaration.Substring(colon + 1).Trim().Trim('\'', '"');
                    string lower = value.ToLowerInvariant();
                    switch (property)
                    {
                        case "font-weight":
                            f.Bold = lower == "bold" || lower == "bolder" || lower.StartsWith("6") || lower.StartsWith("7") || lower.StartsWith("8") || lower.StartsWith("9");
                            break;
                        case "font-style":
                            f.Italic = lower == "italic" || lower == "oblique";
                            break;
                        case "text-decoration":
                            if (lower.Contains("underline"))
                                f.Underline = FontUnderlineStyle.Single;
                            if (lower.Contains("line-through"))
                                f.Strikeout = true;
                            break;
                        case "font-family":
                            f.FontName = value.Split(',')[0].Trim().Trim('\'', '"');
                            break;
                        case "font-size":
                            double size;
                            Match match = Regex.Match(lower, @"^([0-9.]+)\s*(pt|px)?");
                            if (match.Success && double.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size))
                                f.FontSize = (int)Math.Round(match.Groups[2].Value == "px" ? size * 15 : size * 20);
                            break;
                        case "color":
                            Color styleColor;
                            if (TryColor(value, out styleColor))
                                f.ForeColor = styleColor;
                            break;
                        case "text-align":
                            f.Alignment = Alignment(lower);
                            break;
                    }
                }
            }
            return f;
        }

        private static HorizontalAlignment Alignment(string value)
        {
            switch (value.ToLowerInvariant())
            {
                case "center":
                    return HorizontalAlignment.Center;
                case "right":
                    return HorizontalAlignment.Right;
                default:
                    return HorizontalAlignment.Left;
            }
        }

        private static bool TryColor(string value, out Color color)
        {
            color = Color.Black;
            if (string.IsNullOrEmpty(value))
                return false;
            value = value.Trim();
            Match hex = Regex.Match(value, "^#([0-9a-fA-F]{6})$");
            if (hex.Success)
            {
                color = Color.FromArgb(Convert.ToInt32(hex.Groups[1].Value, 16) | unchecked((int)0xFF000000));
                return true;
            }
            Color named = Color.FromName(value);
            if (named.IsKnownColor)
            {
                color = named;
                return true;
            }
            return false;
        }

        private static string Attribute(string tag, string name)
        {
            Match match = Regex.Match(tag, @"\b" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            if (!match.Success)
                return null;
            return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
        }
    }

    /// <summary>Plain text: paragraphs end with CR LF, a table row is its cells separated by tabs.</summary>
    internal static class PlainTextWriter
    {
        internal static string Write(TextPart part, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to; i++)
            {
                char c = part.Chars[i];
                if (c == '\n')
                    sb.Append("\r\n");
                else if (c == TextPart.ObjectChar)
                {
                    Table table = Layout.ObjectAt(part, i) as Table;
                    if (table == null)
                        continue;
                    if (sb.Length > 0 && sb[sb.Length - 1] != '\n')
                        sb.Append("\r\n");
                    foreach (TableRow row in table.RowList)
                        sb.Append(string.Join("\t", row.Cells.Where(cell => !cell.Merged).Select(cell => cell.Text.Replace("\n", " ")))).Append("\r\n");
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
