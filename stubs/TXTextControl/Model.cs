// Stand-in for TX Text Control (a commercial document engine that cannot be had): the plain document model behind the control — text with a character format per character, and the spans (text fields, sections, objects, links) anchored in it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace TXTextControl
{
    /// <summary>
    /// The format of one character, with the paragraph attributes of the paragraph it is in. A
    /// format is never changed once characters use it; a change makes a clone.
    /// </summary>
    internal sealed class CharFormat
    {
        internal string FontName = "Arial";
        internal int FontSize = 200;
        internal bool Bold;
        internal bool Italic;
        internal bool Strikeout;
        internal FontUnderlineStyle Underline;
        internal Color ForeColor = Color.Black;
        internal HorizontalAlignment Alignment;
        internal int LeftIndent;
        internal int HangingIndent;
        internal string Link;

        internal CharFormat Clone()
        {
            return (CharFormat)MemberwiseClone();
        }

        internal CharFormat With(Action<CharFormat> change)
        {
            CharFormat copy = Clone();
            change(copy);
            return copy;
        }

        internal bool SameCharacters(CharFormat other)
        {
            return other != null && FontName == other.FontName && FontSize == other.FontSize && Bold == other.Bold
                && Italic == other.Italic && Strikeout == other.Strikeout && Underline == other.Underline
                && ForeColor.ToArgb() == other.ForeColor.ToArgb() && Link == other.Link;
        }
    }

    internal enum SpanKind
    {
        Field,
        Section,
        Object,
        Link,
        Target
    }

    /// <summary>A range of a text part that moves with the text around it.</summary>
    internal sealed class Span
    {
        internal TextPart Part;
        internal int Pos;
        internal int Len;
        internal readonly SpanKind Kind;
        internal readonly object Owner;

        internal Span(SpanKind kind, object owner)
        {
            Kind = kind;
            Owner = owner;
        }

        internal int End => Pos + Len;
    }

    /// <summary>
    /// A run of text: the main text, a header or footer, or a table cell. Paragraphs end with '\n';
    /// a table, an image or a page number takes one object character.
    /// </summary>
    internal sealed class TextPart
    {
        internal const char ObjectChar = '\uFFFC';

        internal ServerTextControl Control;
        internal readonly StringBuilder Chars = new StringBuilder();
        internal readonly List<CharFormat> Formats = new List<CharFormat>();
        internal readonly List<Span> Spans = new List<Span>();
        internal int SelStart;
        internal int SelLength;
        internal CharFormat Typing;
        internal int TypingPos = -1;
        internal Selection Current;

        internal TextPart(ServerTextControl control)
        {
            Control = control;
        }

        internal int Length => Chars.Length;

        internal string Text => Chars.ToString();

        internal CharFormat DefaultFormat => Control != null ? Control.DefaultFormat() : new CharFormat();

        internal void Changed()
        {
            Control?.Invalidate();
        }

        internal List<T> Owners<T>(SpanKind kind) where T : class
        {
            return Spans.Where(s => s.Kind == kind).OrderBy(s => s.Pos).Select(s => s.Owner as T).Where(o => o != null).ToList();
        }

        internal void AddSpan(Span span, int pos, int len)
        {
            span.Part = this;
            span.Pos = pos;
            span.Len = len;
            Spans.Add(span);
            Changed();
        }

        internal void RemoveSpan(Span span)
        {
            if (Spans.Remove(span))
            {
                span.Part = null;
                Changed();
            }
        }

        internal static int Clamp(int value, int low, int high)
        {
            return value < low ? low : (value > high ? high : value);
        }

        internal static string Normalize(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
        }

        internal void SetSelection(int start, int length)
        {
            start = Clamp(start, 0, Length);
            SelStart = start;
            SelLength = Clamp(length, 0, Length - start);
            Typing = null;
            TypingPos = -1;
        }

        /// <summary>
        /// The format of text typed at pos: the typing format set there, else that of the character
        /// before (unless it ends a paragraph), else that of the character after. Links are not
        /// carried on to new text.
        /// </summary>
        internal CharFormat FormatAt(int pos)
        {
            CharFormat format;
            if (Typing != null && TypingPos == pos)
                format = Typing;
            else if (pos > 0 && pos <= Length && Chars[pos - 1] != '\n')
                format = Formats[pos - 1];
            else if (pos >= 0 && pos < Length)
                format = Formats[pos];
            else if (pos > 0 && pos <= Length)
                format = Formats[pos - 1];
            else
                format = DefaultFormat;
            return format.Link == null ? format : format.With(f => f.Link = null);
        }

        /// <summary>The format of the selection: of its first character, or the typing format.</summary>
        internal CharFormat SelectionFormat()
        {
            return SelLength > 0 ? Formats[SelStart] : FormatAt(SelStart);
        }

        internal void Insert(int pos, string text, CharFormat format, Span grow = null)
        {
            text = Normalize(text);
            if (text.Length == 0)
                return;
            Insert(pos, text, Enumerable.Repeat(format, text.Length).ToList(), grow);
        }

        /// <summary>
        /// Inserts text with one format per character. Spans after pos move; a span that starts at pos
        /// moves too (new text goes in front of a field), except a section, which keeps text typed at
        /// its start; the span to grow takes the text in.
        /// </summary>
        internal void Insert(int pos, string text, IList<CharFormat> formats, Span grow)
        {
            int n = text.Length;
            if (n == 0)
                return;
            pos = Clamp(pos, 0, Length);
            Chars.Insert(pos, text);
            Formats.InsertRange(pos, formats);
            foreach (Span s in Spans)
            {
                if (s == grow)
                    s.Len += n;
                else if (s.Pos > pos)
                    s.Pos += n;
                else if (s.Pos == pos)
                {
                    if (s.Kind != SpanKind.Section)
                        s.Pos += n;
                }
                else if (pos < s.End)
                    s.Len += n;
            }
            Changed();
        }

        /// <summary>
        /// Deletes text. A span inside the deleted range goes with it (a section moves to the start
        /// of the range instead); other spans shrink or move.
        /// </summary>
        internal void Delete(int pos, int count, Span keep = null)
        {
            pos = Clamp(pos, 0, Length);
            count = Clamp(count, 0, Length - pos);
            if (count == 0)
                return;
            int end = pos + count;
            Chars.Remove(pos, count);
            Formats.RemoveRange(pos, count);
            foreach (Span s in Spans.ToList())
            {
                int start = s.Pos;
                int stop = s.End;
                if (start >= end)
                {
                    s.Pos -= count;
                    continue;
                }
                if (stop <= pos)
                    continue;
                if (start >= pos && stop <= end && s != keep && s.Kind != SpanKind.Section)
                {
                    Spans.Remove(s);
                    s.Part = null;
                    continue;
                }
                int newStart = start < pos ? start : pos;
                int newEnd = stop <= end ? pos : stop - count;
                s.Pos = newStart;
                s.Len = Math.Max(0, newEnd - newStart);
            }
            Span previous = null;
            foreach (Span section in Spans.Where(s => s.Kind == SpanKind.Section).OrderBy(s => s.Pos).ToList())
            {
                if (previous != null && previous.Pos == section.Pos)
                {
                    Spans.Remove(section);
                    section.Part = null;
                }
                else
                    previous = section;
            }
            if (SelStart > Length)
                SelStart = Length;
            if (SelStart + SelLength > Length)
                SelLength = Length - SelStart;
            Changed();
        }

        /// <summary>Replaces the selection; the caret ends after the new text, which keeps its format for further typing.</summary>
        internal void ReplaceSelection(string text, CharFormat format = null)
        {
            int start = SelStart;
            CharFormat f = format ?? SelectionFormat();
            if (f.Link != null)
                f = f.With(x => x.Link = null);
            string t = Normalize(text);
            Delete(start, SelLength);
            Insert(start, t, f);
            SelStart = start + t.Length;
            SelLength = 0;
            Typing = f;
            TypingPos = SelStart;
        }

        /// <summary>Changes the selected characters, or the typing format when nothing is selected.</summary>
        internal void ApplyFormat(Action<CharFormat> change)
        {
            if (SelLength == 0)
            {
                int at = SelStart;
                Typing = FormatAt(at).With(change);
                TypingPos = at;
                return;
            }
            for (int i = SelStart; i < SelStart + SelLength; i++)
                Formats[i] = Formats[i].With(change);
            Changed();
        }

        /// <summary>Changes the paragraphs that the range [from, to] touches.</summary>
        internal void ApplyParagraph(int from, int to, Action<CharFormat> change)
        {
            from = Clamp(from, 0, Length);
            to = Clamp(to, from, Length);
            int a = from;
            while (a > 0 && Chars[a - 1] != '\n')
                a--;
            int b = Math.Max(from, to - 1);
            while (b < Length && Chars[b] != '\n')
                b++;
            int last = Math.Min(b, Length - 1);
            for (int i = a; i <= last; i++)
                Formats[i] = Formats[i].With(change);
            Changed();
        }

        /// <summary>Inserts a loaded fragment (text, formats and spans) at pos.</summary>
        internal void InsertPart(int pos, TextPart fragment)
        {
            pos = Clamp(pos, 0, Length);
            Insert(pos, fragment.Text, fragment.Formats.ToList(), null);
            foreach (Span s in fragment.Spans.OrderBy(x => x.Pos).ToList())
            {
                if (s.Kind == SpanKind.Section)
                {
                    if (Control != null && this == Control.Body)
                        Control.InsertSection(pos + s.Pos, s.Owner as ParsedSection);
                    continue;
                }
                s.Part = this;
                s.Pos += pos;
                Spans.Add(s);
                (s.Owner as Table)?.Attach(Control);
            }
            fragment.Spans.Clear();
            Changed();
        }

        /// <summary>
        /// Finds text from start (backwards with Reverse) and selects it; -1 when it is not there.
        /// </summary>
        internal int Find(string text, int start, FindOptions options)
        {
            if (string.IsNullOrEmpty(text) || text.Length > Length)
                return -1;
            StringComparison comparison = (options & FindOptions.MatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            string all = Text;
            int n = text.Length;
            if ((options & FindOptions.Reverse) != 0)
            {
                for (int i = Math.Min(start, Length - n); i >= 0; i--)
                    if (Matches(all, i, text, comparison, options))
                        return Found(i, n);
            }
            else
            {
                for (int i = Math.Max(0, start); i <= Length - n; i++)
                    if (Matches(all, i, text, comparison, options))
                        return Found(i, n);
            }
            return -1;
        }

        private static bool Matches(string all, int i, string text, StringComparison comparison, FindOptions options)
        {
            if (string.Compare(all, i, text, 0, text.Length, comparison) != 0)
                return false;
            if ((options & FindOptions.WholeWord) == 0)
                return true;
            bool before = i == 0 || !char.IsLetterOrDigit(all[i - 1]);
            bool after = i + text.Length >= all.Length || !char.IsLetterOrDigit(all[i + text.Length]);
            return before && after;
        }

        private int Found(int index, int length)
        {
            SetSelection(index, length);
            return index;
        }

        /// <summary>Writes link text in place of the selection; the caret ends after it.</summary>
        internal void InsertLink(Span span, string text, string target)
        {
            if (Control != null)
                Control.Active = this;
            int at = SelStart;
            CharFormat plain = SelectionFormat();
            string t = Normalize(text);
            Delete(at, SelLength);
            Insert(at, t, plain.With(f => f.Link = target));
            AddSpan(span, at, t.Length);
            SetSelection(at + t.Length, 0);
            Typing = plain.Link == null ? plain : plain.With(f => f.Link = null);
            TypingPos = at + t.Length;
        }

        /// <summary>Appends characters at the end while a document is being read.</summary>
        internal void Append(string text, CharFormat format)
        {
            Chars.Append(text);
            for (int i = 0; i < text.Length; i++)
                Formats.Add(format);
        }
    }

    /// <summary>A document as read from RTF, HTML, text or PDF, before it goes into a control.</summary>
    /// <summary>
    /// Walks a snapshot of a collection's items, as the collections hand them out; Current is null
    /// before the first item and after the last.
    /// </summary>
    public class ItemEnumerator<T> : IEnumerator, IDisposable where T : class
    {
        private readonly List<T> items;
        private int index = -1;

        internal ItemEnumerator(List<T> items)
        {
            this.items = items;
        }

        public T Current => index >= 0 && index < items.Count ? items[index] : null;

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            return ++index < items.Count;
        }

        public void Reset()
        {
            index = -1;
        }

        public void Dispose()
        {
        }
    }

    internal sealed class ParsedDocument
    {
        internal readonly TextPart Body = new TextPart(null);
        internal readonly List<ParsedSection> Sections = new List<ParsedSection> { new ParsedSection() };
    }

    /// <summary>A section of a read document; the body marks where each one after the first begins.</summary>
    internal sealed class ParsedSection
    {
        internal SectionBreakKind BreakKind = SectionBreakKind.BeginAtNewPage;
        internal readonly Dictionary<HeaderFooterType, TextPart> Headers = new Dictionary<HeaderFooterType, TextPart>();
    }
}
