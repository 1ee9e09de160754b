// Stand-in for TX Text Control (a commercial document engine that cannot be had): reading RTF — text with character and paragraph formats, fields in RTF's own field syntax (MERGEFIELD as text fields, HYPERLINK, PAGE and NUMPAGES), tables, PNG and JPEG pictures, sections, headers and footers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TXTextControl
{
    internal sealed class RtfReader
    {
        private enum Destination
        {
            Text,
            Skip,
            FontTable,
            ColorTable,
            FieldInstruction,
            Picture
        }

        private sealed class FieldContext
        {
            internal readonly StringBuilder Instruction = new StringBuilder();
            internal TextPart Part;
            internal int ResultStart = -1;
            internal int ResultEnd = -1;
        }

        private sealed class PictureContext
        {
            internal readonly StringBuilder Hex = new StringBuilder();
            internal bool Supported;
            internal int GoalWidth;
            internal int GoalHeight;
            internal int ScaleX = 100;
            internal int ScaleY = 100;
        }

        private sealed class CellDefinition
        {
            internal int Right;
            internal Color Back = Color.Empty;
            internal readonly int[] Border = new int[4];
            internal readonly Color[] BorderColor = { Color.Black, Color.Black, Color.Black, Color.Black };
            internal bool MergeFirst;
            internal bool Merged;
        }

        private sealed class State
        {
            internal Destination Destination;
            internal CharFormat Format;
            internal TextPart Part;
            internal int Uc = 1;
            internal bool InTable;
            internal FieldContext Field;
            internal bool OwnsField;
            internal bool IsResult;
            internal PictureContext Picture;
            internal bool OwnsPicture;
            internal bool Star;

            internal State Clone()
            {
                State copy = (State)MemberwiseClone();
                copy.OwnsField = false;
                copy.IsResult = false;
                copy.OwnsPicture = false;
                copy.Star = false;
                return copy;
            }
        }

        private readonly string rtf;
        private int pos;
        private readonly ParsedDocument document = new ParsedDocument();
        private readonly Stack<State> stack = new Stack<State>();
        private State state;
        private readonly Dictionary<int, string> fonts = new Dictionary<int, string>();
        private int defaultFont;
        private int fontNumber;
        private readonly StringBuilder fontName = new StringBuilder();
        private readonly List<Color> colors = new List<Color>();
        private int red;
        private int green;
        private int blue;
        private bool colorSet;
        private Encoding encoding = Encoding.GetEncoding(1252);
        private readonly Dictionary<TextPart, int> paragraphStart = new Dictionary<TextPart, int>();
        private List<CellDefinition> rowDefinitions = new List<CellDefinition>();
        private CellDefinition pendingCell = new CellDefinition();
        private int borderSide = -1;
        private TextPart tableHost;
        private List<List<TextPart>> tableRows;
        private List<List<CellDefinition>> tableDefinitions;
        private List<TextPart> rowCells;
        private TextPart cell;

        private RtfReader(string rtf)
        {
            this.rtf = rtf;
        }

        internal static ParsedDocument Read(string rtf)
        {
            var reader = new RtfReader(rtf ?? string.Empty);
            reader.Run();
            return reader.document;
        }

        private void Run()
        {
            state = new State { Destination = Destination.Text, Format = new CharFormat { FontSize = 240 }, Part = document.Body };
            while (pos < rtf.Length)
            {
                char c = rtf[pos];
                switch (c)
                {
                    case '{':
                        pos++;
                        stack.Push(state);
                        state = state.Clone();
                        break;
                    case '}':
                        pos++;
                        EndGroup();
                        break;
                    case '\\':
                        pos++;
                        Control();
                        break;
                    case '\r':
                    case '\n':
                        pos++;
                        break;
                    default:
                        pos++;
                        Character(c);
                        break;
                }
            }
            FlushTable();
            FinishParagraph(document.Body, state.Format);
        }

        private void EndGroup()
        {
            if (stack.Count == 0)
                return;
            State closed = state;
            state = stack.Pop();
            if (closed.IsResult && closed.Field != null && closed.Field.Part != null)
                closed.Field.ResultEnd = closed.Field.Part.Length;
            if (closed.OwnsPicture)
                FinishPicture(closed.Picture);
            if (closed.OwnsField)
                FinishField(closed.Field);
            if (closed.Part != state.Part)
            {
                if (closed.Part == tableHost)
                    FlushTable();
                FinishParagraph(closed.Part, closed.Format);
            }
        }

        private void Control()
        {
            if (pos >= rtf.Length)
                return;
            char c = rtf[pos];
            if (!(c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z'))
            {
                pos++;
                switch (c)
                {
                    case '\'':
                        if (pos + 2 <= rtf.Length)
                        {
                            int value;
                            if (int.TryParse(rtf.Substring(pos, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                                Character(encoding.GetString(new[] { (byte)value })[0]);
                            pos += 2;
                        }
                        break;
                    case '*':
                        state.Star = true;
                        break;
                    case '~':
                        Character('\u00A0');
                        break;
                    case '_':
                        Character('-');
                        break;
                    case '\r':
                    case '\n':
                        Word("par", null);
                        break;
                    case '\\':
                    case '{':
                    case '}':
                        Character(c);
                        break;
                }
                return;
            }
            int start = pos;
            while (pos < rtf.Length && (rtf[pos] >= 'a' && rtf[pos] <= 'z' || rtf[pos] >= 'A' && rtf[pos] <= 'Z'))
                pos++;
            string word = rtf.Substring(start, pos - start);
            int? parameter = null;
            if (pos < rtf.Length && (rtf[pos] == '-' || char.IsDigit(rtf[pos])))
            {
                int numberStart = pos;
                pos++;
                while (pos < rtf.Length && char.IsDigit(rtf[pos]))
                    pos++;
                int value;
                if (int.TryParse(rtf.Substring(numberStart, pos - numberStart), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                    parameter = value;
            }
            if (pos < rtf.Length && rtf[pos] == ' ')
                pos++;
            Word(word, parameter);
        }

        private void Word(string word, int? parameter)
        {
            if (state.Destination == Destination.Skip)
                return;
            if (state.Star)
            {
                state.Star = false;
                if (word == "fldinst")
                    state.Destination = Destination.FieldInstruction;
                else if (word != "shppict")
                    state.Destination = Destination.Skip;
                return;
            }
            bool on = parameter != 0;
            int p = parameter ?? 0;
            switch (word)
            {
                case "ansicpg":
                    try
                    {
                        encoding = Encoding.GetEncoding(p);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "deff":
                    defaultFont = p;
                    break;
                case "uc":
                    state.Uc = parameter ?? 1;
                    break;
                case "u":
                    if (parameter.HasValue)
                    {
                        Character((char)(p < 0 ? p + 65536 : p));
                        SkipFallback(state.Uc);
                    }
                    break;
                case "fonttbl":
                    state.Destination = Destination.FontTable;
                    break;
                case "colortbl":
                    state.Destination = Destination.ColorTable;
                    break;
                // Style sheets, list tables and the list text of numbered paragraphs are skipped.
                // RTF bullets and numbering are therefore lost in this stub, while TX Text Control
                // reads styles and numbered lists.
                case "stylesheet":
                case "info":
                case "listtable":
                case "listoverridetable":
                case "nonshppict":
                case "themedata":
                case "colorschememapping":
                case "latentstyles":
                case "datastore":
                case "xmlnstbl":
                case "rsidtbl":
                case "generator":
                case "listtext":
                case "pntext":
                case "object":
                case "filetbl":
                case "revtbl":
                case "pgdsctbl":
                case "footnote":
                    state.Destination = Destination.Skip;
                    break;
                case "red":
                    red = p;
                    colorSet = true;
                    break;
                case "green":
                    green = p;
                    colorSet = true;
                    break;
                case "blue":
                    blue = p;
                    colorSet = true;
                    break;
                case "f":
                    if (state.Destination == Destination.FontTable)
                        fontNumber = p;
                    else
                        SetFormat(f => f.FontName = Font(p));
                    break;
                case "fs":
                    SetFormat(f => f.FontSize = (parameter ?? 24) * 10);
                    break;
                case "b":
                    SetFormat(f => f.Bold = on);
                    break;
                case "i":
                    SetFormat(f => f.Italic = on);
                    break;
                case "strike":
                case "striked":
                    SetFormat(f => f.Strikeout = on);
                    break;
                case "ul":
                case "uldb":
                case "ulw":
                    SetFormat(f => f.Underline = on ? FontUnderlineStyle.Single : FontUnderlineStyle.None);
                    break;
                case "ulnone":
                    SetFormat(f => f.Underline = FontUnderlineStyle.None);
                    break;
                case "uld":
                case "uldash":
                case "uldashd":
                    SetFormat(f => f.Underline = on ? FontUnderlineStyle.SingleDot : FontUnderlineStyle.None);
                    break;
                case "ulth":
                case "ulthd":
                    SetFormat(f => f.Underline = on ? FontUnderlineStyle.SingleThick : FontUnderlineStyle.None);
                    break;
                case "cf":
                    SetFormat(f => f.ForeColor = ColorAt(p));
                    break;
                case "plain":
                    SetFormat(f =>
                    {
                        f.FontName = Font(defaultFont);
                        f.FontSize = 240;
                        f.Bold = false;
                        f.Italic = false;
                        f.Strikeout = false;
                        f.Underline = FontUnderlineStyle.None;
                        f.ForeColor = Color.Black;
                    });
                    break;
                case "pard":
                    SetFormat(f =>
                    {
                        f.Alignment = HorizontalAlignment.Left;
                        f.LeftIndent = 0;
                        f.HangingIndent = 0;
                    });
                    state.InTable = false;
                    break;
                // \qj falls back to left alignment in this stub. TX Text Control supports
                // justified alignment and keeps justified paragraphs.
                case "ql":
                case "qj":
                    SetFormat(f => f.Alignment = HorizontalAlignment.Left);
                    break;
                case "qc":
                    SetFormat(f => f.Alignment = HorizontalAlignment.Center);
                    break;
                case "qr":
                    SetFormat(f => f.Alignment = HorizontalAlignment.Right);
                    break;
                case "li":
                    SetFormat(f => f.LeftIndent = p);
                    break;
                case "fi":
                    SetFormat(f => f.HangingIndent = -p);
                    break;
                // \line ends a paragraph here, exactly like \par. TX Text Control keeps an RTF
                // line break as a break inside the paragraph.
                case "par":
                case "line":
                    Paragraph();
                    break;
                case "tab":
                    Character('\t');
                    break;
                case "emdash":
                    Character('\u2014');
                    break;
                case "endash":
                    Character('\u2013');
                    break;
                case "bullet":
                    Character('\u2022');
                    break;
                case "lquote":
                    Character('\u2018');
                    break;
                case "rquote":
                    Character('\u2019');
                    break;
                case "ldblquote":
                    Character('\u201C');
                    break;
                case "rdblquote":
                    Character('\u201D');
                    break;
                case "emspace":
                case "enspace":
                case "qmspace":
                    Character(' ');
                    break;
                case "sect":
                case "page":
                    SectionBreak();
                    break;
                case "sbknone":
                    document.Sections[document.Sections.Count - 1].BreakKind = SectionBreakKind.BeginAtNewLine;
                    break;
                case "sbkpage":
                case "sbkcol":
                case "sbkeven":
                case "sbkodd":
                    document.Sections[document.Sections.Count - 1].BreakKind = SectionBreakKind.BeginAtNewPage;
                    break;
                case "header":
                case "headerl":
                case "headerr":
                    StartHeader(HeaderFooterType.Header);
                    break;
                case "headerf":
                    StartHeader(HeaderFooterType.FirstPageHeader);
                    break;
                case "footer":
                case "footerl":
                case "footerr":
                    StartHeader(HeaderFooterType.Footer);
                    break;
                case "footerf":
                    StartHeader(HeaderFooterType.FirstPageFooter);
                    break;
                case "field":
                    state.Field = new FieldContext();
                    state.OwnsField = true;
                    break;
                case "fldinst":
                    state.Destination = Destination.FieldInstruction;
                    break;
                case "fldrslt":
                    if (state.Field != null)
                    {
                        TextPart target = Target();
                        state.Field.Part = target;
                        state.Field.ResultStart = target.Length;
                        state.IsResult = true;
                    }
                    break;
                case "pict":
                    state.Destination = Destination.Picture;
                    state.Picture = new PictureContext();
                    state.OwnsPicture = true;
                    break;
                case "pngblip":
                case "jpegblip":
                    if (state.Picture != null)
                        state.Picture.Supported = true;
                    break;
                case "picwgoal":
                    if (state.Picture != null)
                        state.Picture.GoalWidth = p;
                    break;
                case "pichgoal":
                    if (state.Picture != null)
                        state.Picture.GoalHeight = p;
                    break;
                case "picscalex":
                    if (state.Picture != null && p > 0)
                        state.Picture.ScaleX = p;
                    break;
                case "picscaley":
                    if (state.Picture != null && p > 0)
                        state.Picture.ScaleY = p;
                    break;
                case "bin":
                    pos = Math.Min(rtf.Length, pos + Math.Max(0, p));
                    break;
                case "trowd":
                    rowDefinitions = new List<CellDefinition>();
                    pendingCell = new CellDefinition();
                    borderSide = -1;
                    break;
                case "cellx":
                    pendingCell.Right = p;
                    rowDefinitions.Add(pendingCell);
                    pendingCell = new CellDefinition();
                    borderSide = -1;
                    break;
                case "clcbpat":
                    pendingCell.Back = ColorAt(p);
                    break;
                case "clbrdrl":
                    borderSide = 0;
                    break;
                case "clbrdrt":
                    borderSide = 1;
                    break;
                case "clbrdrr":
                    borderSide = 2;
                    break;
                case "clbrdrb":
                    borderSide = 3;
                    break;
                case "brdrs":
                case "brdrth":
                    if (borderSide >= 0 && pendingCell.Border[borderSide] == 0)
                        pendingCell.Border[borderSide] = 1;
                    break;
                case "brdrw":
                    if (borderSide >= 0)
                        pendingCell.Border[borderSide] = Math.Max(1, p / 10);
                    break;
                case "brdrcf":
                    if (borderSide >= 0)
                        pendingCell.BorderColor[borderSide] = ColorAt(p);
                    break;
                case "clmgf":
                    pendingCell.MergeFirst = true;
                    break;
                case "clmrg":
                    pendingCell.Merged = true;
                    break;
                case "intbl":
                    state.InTable = true;
                    break;
                case "cell":
                    EndCell();
                    break;
                case "row":
                    EndRow();
                    break;
            }
        }

        private void SkipFallback(int count)
        {
            for (int i = 0; i < count && pos < rtf.Length; i++)
            {
                char c = rtf[pos];
                if (c == '{' || c == '}')
                    return;
                if (c == '\\')
                {
                    if (pos + 1 < rtf.Length && rtf[pos + 1] == '\'')
                        pos += 4;
                    else
                        return;
                }
                else
                    pos++;
            }
        }

        private void SetFormat(Action<CharFormat> change)
        {
            state.Format = state.Format.With(change);
        }

        private string Font(int number)
        {
            string name;
            return fonts.TryGetValue(number, out name) && name.Length > 0 ? name : "Arial";
        }

        private Color ColorAt(int index)
        {
            return index > 0 && index < colors.Count ? colors[index] : Color.Black;
        }

        private void Character(char c)
        {
            switch (state.Destination)
            {
                case Destination.Skip:
                    return;
                case Destination.FontTable:
                    if (c == ';')
                    {
                        fonts[fontNumber] = fontName.ToString().Trim();
                        fontName.Clear();
                    }
                    else
                        fontName.Append(c);
                    return;
                case Destination.ColorTable:
                    if (c == ';')
                    {
                        colors.Add(colorSet ? Color.FromArgb(red, green, blue) : Color.Black);
                        red = green = blue = 0;
                        colorSet = false;
                    }
                    return;
                case Destination.FieldInstruction:
                    state.Field?.Instruction.Append(c);
                    return;
                case Destination.Picture:
                    state.Picture?.Hex.Append(c);
                    return;
            }
            Target().Append(c.ToString(), state.Format);
        }

        /// <summary>The text that characters go to: the open table cell, else the current part.</summary>
        private TextPart Target()
        {
            if (state.InTable)
            {
                StartTable();
                if (cell == null)
                {
                    cell = new TextPart(null);
                    paragraphStart[cell] = 0;
                }
                return cell;
            }
            if (tableRows != null && tableHost == state.Part)
                FlushTable();
            return state.Part;
        }

        private void Paragraph()
        {
            if (state.Destination != Destination.Text)
                return;
            TextPart target = Target();
            target.Append("\n", state.Format);
            FinishParagraph(target, state.Format);
        }

        /// <summary>Gives the paragraph just ended the paragraph attributes in force at its end.</summary>
        private void FinishParagraph(TextPart part, CharFormat format)
        {
            int from;
            if (!paragraphStart.TryGetValue(part, out from))
                from = 0;
            for (int i = from; i < part.Length; i++)
            {
                CharFormat f = part.Formats[i];
                if (f.Alignment != format.Alignment || f.LeftIndent != format.LeftIndent || f.HangingIndent != format.HangingIndent)
                    part.Formats[i] = f.With(x =>
                    {
                        x.Alignment = format.Alignment;
                        x.LeftIndent = format.LeftIndent;
                        x.HangingIndent = format.HangingIndent;
                    });
            }
            paragraphStart[part] = part.Length;
        }

        private void SectionBreak()
        {
            if (state.Part != document.Body)
                return;
            FlushTable();
            TextPart body = document.Body;
            if (body.Length > 0 && body.Chars[body.Length - 1] != '\n')
            {
                body.Append("\n", state.Format);
                FinishParagraph(body, state.Format);
            }
            var section = new ParsedSection();
            document.Sections.Add(section);
            body.Spans.Add(new Span(SpanKind.Section, section) { Part = body, Pos = body.Length });
        }

        private void StartHeader(HeaderFooterType type)
        {
            FlushTable();
            var part = new TextPart(null);
            document.Sections[document.Sections.Count - 1].Headers[type] = part;
            paragraphStart[part] = 0;
            state.Part = part;
            state.InTable = false;
        }

        private void StartTable()
        {
            if (tableRows != null)
                return;
            tableHost = state.Part;
            tableRows = new List<List<TextPart>>();
            tableDefinitions = new List<List<CellDefinition>>();
            rowCells = new List<TextPart>();
        }

        private void EndCell()
        {
            StartTable();
            TextPart done = cell ?? new TextPart(null);
            FinishParagraph(done, state.Format);
            if (done.Length > 0 && done.Chars[done.Length - 1] == '\n')
            {
                done.Chars.Remove(done.Length - 1, 1);
                done.Formats.RemoveAt(done.Formats.Count - 1);
            }
            rowCells.Add(done);
            cell = null;
        }

        private void EndRow()
        {
            StartTable();
            if (cell != null && cell.Length > 0)
                EndCell();
            tableRows.Add(rowCells);
            tableDefinitions.Add(rowDefinitions);
            rowCells = new List<TextPart>();
            cell = null;
        }

        /// <summary>Makes the table read so far and puts it into its text as one object character.</summary>
        private void FlushTable()
        {
            if (tableRows == null)
                return;
            if (rowCells != null && rowCells.Count > 0)
            {
                tableRows.Add(rowCells);
                tableDefinitions.Add(rowDefinitions);
            }
            TextPart host = tableHost;
            List<List<TextPart>> rows = tableRows;
            List<List<CellDefinition>> definitions = tableDefinitions;
            tableRows = null;
            tableDefinitions = null;
            rowCells = null;
            cell = null;
            tableHost = null;
            if (rows.Count == 0)
                return;
            int columns = Math.Max(1, rows.Max(r => r.Count));
            List<CellDefinition> widest = definitions.OrderByDescending(d => d.Count).First();
            var table = new Table(rows.Count, columns, 1440);
            int previous = 0;
            for (int c = 0; c < columns; c++)
            {
                int right = c < widest.Count ? widest[c].Right : previous + 1440;
                table.ColumnList[c].Width = right > previous ? right - previous : 1440;
                previous = Math.Max(previous, right);
            }
            for (int r = 0; r < rows.Count; r++)
            {
                List<TableCell> cells = table.RowList[r].Cells;
                for (int c = 0; c < columns; c++)
                {
                    if (c < rows[r].Count)
                        cells[c].Part.InsertPart(0, rows[r][c]);
                    if (c >= definitions[r].Count)
                        continue;
                    CellDefinition definition = definitions[r][c];
                    TableCellFormat format = cells[c].CellFormat;
                    format.BackColor = definition.Back;
                    format.LeftBorderWidth = definition.Border[0];
                    format.TopBorderWidth = definition.Border[1];
                    format.RightBorderWidth = definition.Border[2];
                    format.BottomBorderWidth = definition.Border[3];
                    format.LeftBorderColor = definition.BorderColor[0];
                    format.TopBorderColor = definition.BorderColor[1];
                    format.RightBorderColor = definition.BorderColor[2];
                    format.BottomBorderColor = definition.BorderColor[3];
                    cells[c].Merged = definition.Merged;
                }
                for (int c = 0; c < columns; c++)
                {
                    if (c < definitions[r].Count && definitions[r][c].MergeFirst)
                    {
                        int span = 1;
                        while (c + span < columns && c + span < definitions[r].Count && definitions[r][c + span].Merged)
                            span++;
                        cells[c].ColumnSpan = span;
                    }
                }
            }
            host.Append(TextPart.ObjectChar.ToString(), state.Format);
            host.AddSpan(table.Span, host.Length - 1, 1);
        }

        private void FinishPicture(PictureContext picture)
        {
            // Only PNG and JPEG pictures are kept. Other picture data, such as WMF or EMF
            // metafiles, is dropped here, though TX Text Control loads those image formats.
            if (picture == null || !picture.Supported)
                return;
            string hex = new string(picture.Hex.ToString().Where(Uri.IsHexDigit).ToArray());
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (!ImageHeader.IsPngOrJpeg(data))
                return;
            var image = new Image();
            image.SetData(data, picture.GoalWidth, picture.GoalHeight);
            image.HorizontalScaling = picture.ScaleX;
            image.VerticalScaling = picture.ScaleY;
            TextPart target = Target();
            target.Append(TextPart.ObjectChar.ToString(), state.Format);
            target.AddSpan(image.Span, target.Length - 1, 1);
        }

        private void FinishField(FieldContext field)
        {
            if (field == null)
                return;
            if (field.Part == null)
            {
                field.Part = Target();
                field.ResultStart = field.Part.Length;
            }
            if (field.ResultEnd < 0)
                field.ResultEnd = field.Part.Length;
            TextPart part = field.Part;
            int start = field.ResultStart;
            int length = Math.Max(0, field.ResultEnd - start);
            string instruction = field.Instruction.ToString().Trim();
            int space = instruction.IndexOfAny(new[] { ' ', '\t' });
            string keyword = (space < 0 ? instruction : instruction.Substring(0, space)).ToUpperInvariant();
            string rest = space < 0 ? string.Empty : instruction.Substring(space + 1).Trim();
            switch (keyword)
            {
                case "MERGEFIELD":
                    int switches = rest.IndexOf(" \\*", StringComparison.Ordinal);
                    if (switches >= 0)
                        rest = rest.Substring(0, switches).Trim();
                    var textField = new TextField(Unquote(rest));
                    part.AddSpan(textField.Span, start, length);
                    break;
                case "HYPERLINK":
                    string target = LinkTarget(rest);
                    for (int i = start; i < start + length; i++)
                        part.Formats[i] = part.Formats[i].With(f => f.Link = target);
                    break;
                case "PAGE":
                case "NUMPAGES":
                    CharFormat format = length > 0 ? part.Formats[start] : state.Format;
                    if (start + length == part.Length)
                    {
                        part.Chars.Remove(start, length);
                        part.Formats.RemoveRange(start, length);
                        var number = new PageNumberField { ShowNumberOfPages = keyword == "NUMPAGES" };
                        part.Append(TextPart.ObjectChar.ToString(), format);
                        part.AddSpan(number.Span, part.Length - 1, 1);
                    }
                    break;
            }
        }

        private static string Unquote(string text)
        {
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                return text.Substring(1, text.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            return text;
        }

        private static string LinkTarget(string text)
        {
            bool local = text.StartsWith("\\l", StringComparison.Ordinal);
            if (local)
                text = text.Substring(2).Trim();
            string target;
            if (text.StartsWith("\"", StringComparison.Ordinal))
            {
                int end = text.IndexOf('"', 1);
                target = end > 0 ? text.Substring(1, end - 1) : text.Substring(1);
            }
            else
            {
                int end = text.IndexOf(' ');
                target = end > 0 ? text.Substring(0, end) : text;
            }
            return local ? "#" + target : target;
        }
    }
}
