// Stand-in for TX Text Control (a commercial document engine that cannot be had): sections, their headers and footers, and page number fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TXTextControl
{
    /// <summary>A section of the main text with its own break kind and headers and footers.</summary>
    public class Section
    {
        internal readonly Span Span;
        internal readonly ServerTextControl Control;

        internal Section(ServerTextControl control)
        {
            Control = control;
            Span = new Span(SpanKind.Section, this);
            Format = new SectionFormat(control);
            HeadersAndFooters = new HeaderFooterCollection(control);
        }

        /// <summary>1-based position of the section's first character.</summary>
        public int Start => Span.Pos + 1;

        public SectionFormat Format { get; }

        public HeaderFooterCollection HeadersAndFooters { get; }
    }

    public class SectionFormat
    {
        private readonly ServerTextControl control;
        private SectionBreakKind breakKind = SectionBreakKind.BeginAtNewPage;

        internal SectionFormat(ServerTextControl control)
        {
            this.control = control;
        }

        public SectionBreakKind BreakKind
        {
            get { return breakKind; }
            set
            {
                breakKind = value;
                control?.Invalidate();
            }
        }
    }

    public class SectionCollection : IEnumerable
    {
        private readonly ServerTextControl control;

        internal SectionCollection(ServerTextControl control)
        {
            this.control = control;
        }

        internal List<Section> Items()
        {
            return control.Body.Owners<Section>(SpanKind.Section);
        }

        public int Count => Items().Count;

        public SectionEnumerator GetEnumerator()
        {
            return new SectionEnumerator(Items());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Starts a new section at the input position (ending the paragraph there) and returns it. In a
        /// document without text the first section is returned, so no empty page comes first.
        /// </summary>
        public Section AddAndGet(SectionBreakKind sectionBreakKind)
        {
            TextPart body = control.Body;
            control.Active = body;
            if (body.Length == 0)
                return Items()[0];
            int at = body.SelStart;
            if (at > 0 && body.Chars[at - 1] != '\n')
            {
                body.Insert(at, "\n", body.FormatAt(at));
                at++;
            }
            Section section = Items().FirstOrDefault(s => s.Span.Pos == at);
            if (section == null)
                section = control.InsertSection(at, null);
            section.Format.BreakKind = sectionBreakKind;
            body.SetSelection(at, 0);
            return section;
        }

        public sealed class SectionEnumerator : ItemEnumerator<Section>
        {
            internal SectionEnumerator(List<Section> items)
                : base(items)
            {
            }
        }
    }

    public class HeaderFooterCollection : IEnumerable
    {
        private readonly ServerTextControl control;
        private readonly List<HeaderFooter> items = new List<HeaderFooter>();

        internal HeaderFooterCollection(ServerTextControl control)
        {
            this.control = control;
        }

        /// <summary>Adds an empty header or footer of each type named that is not there yet.</summary>
        public bool Add(HeaderFooterType type)
        {
            bool added = false;
            foreach (HeaderFooterType single in Singles(type))
            {
                if (GetItem(single) == null)
                {
                    items.Add(new HeaderFooter(control, single, new TextPart(control)));
                    added = true;
                }
            }
            control?.Invalidate();
            return added;
        }

        /// <summary>The header or footer of that type, or null.</summary>
        public HeaderFooter GetItem(HeaderFooterType type)
        {
            return items.FirstOrDefault(h => h.Type == type);
        }

        public void Remove(HeaderFooterType type)
        {
            items.RemoveAll(h => (type & h.Type) != 0);
            control?.Invalidate();
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }

        internal void Load(HeaderFooterType type, TextPart content)
        {
            Remove(type);
            TextPart part = new TextPart(control);
            part.InsertPart(0, content);
            items.Add(new HeaderFooter(control, type, part));
        }

        private static IEnumerable<HeaderFooterType> Singles(HeaderFooterType type)
        {
            foreach (HeaderFooterType single in new[] { HeaderFooterType.Header, HeaderFooterType.FirstPageHeader, HeaderFooterType.Footer, HeaderFooterType.FirstPageFooter })
                if ((type & single) != 0)
                    yield return single;
        }
    }

    public class HeaderFooter
    {
        internal readonly TextPart Part;

        internal HeaderFooter(ServerTextControl control, HeaderFooterType type, TextPart part)
        {
            Type = type;
            Part = part;
        }

        public HeaderFooterType Type { get; }

        public Selection Selection
        {
            get { return Part.Current ?? (Part.Current = new Selection(Part)); }
            set { value?.Bind(Part); }
        }

        public TextFieldCollection TextFields => new TextFieldCollection(Part);

        public PageNumberFieldCollection PageNumberFields => new PageNumberFieldCollection(Part);

        /// <summary>Kept for the callers; a section without its own header or footer shows the previous section's.</summary>
        public bool ConnectedToPrevious { get; set; }

        public int Find(string text, int start, FindOptions options)
        {
            return Part.Find(text, start, options);
        }
    }

    /// <summary>The page number, or with ShowNumberOfPages the number of pages, shown in a header or footer.</summary>
    public class PageNumberField
    {
        internal readonly Span Span;
        internal int StartNumber;
        internal NumberFormat Format;

        public PageNumberField()
            : this(1, NumberFormat.Unicoded)
        {
        }

        public PageNumberField(int startNumber, NumberFormat numberFormat)
        {
            Span = new Span(SpanKind.Object, this);
            StartNumber = startNumber;
            Format = numberFormat;
            Editable = true;
        }

        /// <summary>
        /// Editable and DoubledInputPosition are only stored in this stub and nothing here reads
        /// them, while in TX Text Control they decide whether the field's text can be edited and
        /// whether the field has an input position on each side.
        /// </summary>
        public bool Editable { get; set; }

        public bool DoubledInputPosition { get; set; }

        public bool ShowNumberOfPages { get; set; }

        /// <summary>The text shown on a page: 3 as "3", "III" or "C".</summary>
        internal string Text(int page, int pages)
        {
            if (ShowNumberOfPages)
                return pages.ToString();
            int number = page + StartNumber - 1;
            switch (Format)
            {
                case NumberFormat.NumberRoman:
                    return Roman(number);
                case NumberFormat.CapitalLetters:
                    return Letters(number);
                default:
                    return number.ToString();
            }
        }

        private static string Roman(int number)
        {
            if (number <= 0)
                return number.ToString();
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < values.Length; i++)
                while (number >= values[i])
                {
                    sb.Append(numerals[i]);
                    number -= values[i];
                }
            return sb.ToString();
        }

        private static string Letters(int number)
        {
            if (number <= 0)
                return number.ToString();
            string result = string.Empty;
            while (number > 0)
            {
                number--;
                result = (char)('A' + number % 26) + result;
                number /= 26;
            }
            return result;
        }
    }

    public class PageNumberFieldCollection
    {
        private readonly TextPart part;

        internal PageNumberFieldCollection(TextPart part)
        {
            this.part = part;
        }

        /// <summary>Puts the field in place of the selection; the caret ends after it.</summary>
        public bool Add(PageNumberField pageNumberField)
        {
            int at = part.SelStart;
            CharFormat format = part.SelectionFormat();
            part.Delete(at, part.SelLength);
            part.Insert(at, TextPart.ObjectChar.ToString(), format);
            part.AddSpan(pageNumberField.Span, at, 1);
            part.SetSelection(at + 1, 0);
            part.Typing = format;
            part.TypingPos = at + 1;
            // This stub returns true whatever happens, whereas TX Text Control returns false when
            // the field could not be inserted.
            return true;
        }
    }
}
