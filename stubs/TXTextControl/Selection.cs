// Stand-in for TX Text Control (a commercial document engine that cannot be had): the selection, its paragraph format and the input position.
using System;
using System.Drawing;

namespace TXTextControl
{
    /// <summary>
    /// A selection. One made with new holds its start, length, text and formats until it is assigned
    /// to a control or a header/footer; it is then bound to that text and acts on it directly. An
    /// empty bound selection reads as the whole text of its part (so callers can place a new
    /// selection at the end of a header or footer).
    /// </summary>
    public class Selection
    {
        internal TextPart Part;
        private int start;
        private int length;
        private string text;
        private bool? bold;
        private bool? italic;
        private bool? strikeout;
        private FontUnderlineStyle? underline;
        private string fontName;
        private int? fontSize;
        private Color? foreColor;
        private ParagraphFormat paragraphFormat;

        public Selection()
        {
        }

        public Selection(int start, int length)
        {
            this.start = start;
            this.length = length;
        }

        internal Selection(TextPart part)
        {
            Part = part;
        }

        public int Start
        {
            get { return Part != null ? Part.SelStart : start; }
            set
            {
                if (Part != null)
                    Part.SetSelection(value, Part.SelLength);
                else
                    start = value;
            }
        }

        public int Length
        {
            get { return Part != null ? Part.SelLength : length; }
            set
            {
                if (Part != null)
                    Part.SetSelection(Part.SelStart, value);
                else
                    length = value;
            }
        }

        public string Text
        {
            get
            {
                if (Part == null)
                    return text ?? string.Empty;
                return Part.SelLength == 0 ? Part.Text : Part.Chars.ToString(Part.SelStart, Part.SelLength);
            }
            set
            {
                if (Part == null)
                    text = value ?? string.Empty;
                else
                    Part.ReplaceSelection(value ?? string.Empty);
            }
        }

        public bool Bold
        {
            get { return Part != null ? Part.SelectionFormat().Bold : bold ?? false; }
            set { Change(f => f.Bold = value, () => bold = value); }
        }

        public bool Italic
        {
            get { return Part != null ? Part.SelectionFormat().Italic : italic ?? false; }
            set { Change(f => f.Italic = value, () => italic = value); }
        }

        public bool Strikeout
        {
            get { return Part != null ? Part.SelectionFormat().Strikeout : strikeout ?? false; }
            set { Change(f => f.Strikeout = value, () => strikeout = value); }
        }

        public FontUnderlineStyle Underline
        {
            get { return Part != null ? Part.SelectionFormat().Underline : underline ?? FontUnderlineStyle.None; }
            set { Change(f => f.Underline = value, () => underline = value); }
        }

        public string FontName
        {
            get { return Part != null ? Part.SelectionFormat().FontName : fontName; }
            set { Change(f => f.FontName = value, () => fontName = value); }
        }

        /// <summary>In twips (a 12 point font is 240).</summary>
        public int FontSize
        {
            get { return Part != null ? Part.SelectionFormat().FontSize : fontSize ?? 0; }
            set { Change(f => f.FontSize = value, () => fontSize = value); }
        }

        public Color ForeColor
        {
            get { return Part != null ? Part.SelectionFormat().ForeColor : foreColor ?? Color.Black; }
            set { Change(f => f.ForeColor = value, () => foreColor = value); }
        }

        /// <summary>
        /// Of a bound selection: a format whose settings change the selected paragraphs. Setting one
        /// applies the values that were set on it.
        /// </summary>
        public ParagraphFormat ParagraphFormat
        {
            get
            {
                if (Part != null)
                    return new ParagraphFormat(this);
                return paragraphFormat ?? (paragraphFormat = new ParagraphFormat());
            }
            set
            {
                if (value == null)
                    return;
                if (Part != null)
                    value.ApplyTo(this);
                else
                    paragraphFormat = value;
            }
        }

        public void Load(string stringData, StringStreamType stringStreamType)
        {
            Insert(DocumentReader.Read(stringData, stringStreamType));
        }

        public void Load(byte[] binaryData, BinaryStreamType binaryStreamType)
        {
            Insert(DocumentReader.Read(binaryData, binaryStreamType));
        }

        /// <summary>Saves the selected text (all of its part when nothing is selected).</summary>
        public void Save(out byte[] binaryData, BinaryStreamType binaryStreamType)
        {
            TextPart part = Part ?? new TextPart(null);
            int from = part.SelLength == 0 ? 0 : part.SelStart;
            int to = part.SelLength == 0 ? part.Length : part.SelStart + part.SelLength;
            switch (binaryStreamType)
            {
                case BinaryStreamType.InternalFormat:
                case BinaryStreamType.InternalUnicodeFormat:
                    binaryData = System.Text.Encoding.UTF8.GetBytes(RtfWriter.WriteRange(part, from, to));
                    break;
                default:
                    // This stub writes only the two internal stream types, both as UTF-8 bytes of
                    // RtfWriter output, and throws for any other type, while TX Text Control also
                    // saves a selection in other binary formats such as Word or PDF.
                    throw new NotSupportedException("The TX Text Control stand-in saves a selection only in its internal format.");
            }
        }

        #region Binding

        private void Change(Action<CharFormat> bound, Action pending)
        {
            if (Part != null)
                Part.ApplyFormat(bound);
            else
                pending();
        }

        private void ApplyPending(CharFormat f)
        {
            if (bold.HasValue) f.Bold = bold.Value;
            if (italic.HasValue) f.Italic = italic.Value;
            if (strikeout.HasValue) f.Strikeout = strikeout.Value;
            if (underline.HasValue) f.Underline = underline.Value;
            if (fontName != null) f.FontName = fontName;
            if (fontSize.HasValue) f.FontSize = fontSize.Value;
            if (foreColor.HasValue) f.ForeColor = foreColor.Value;
        }

        private bool HasPendingFormat => bold.HasValue || italic.HasValue || strikeout.HasValue || underline.HasValue
            || fontName != null || fontSize.HasValue || foreColor.HasValue;

        /// <summary>
        /// Assigns this selection to a text: it selects its range there, then writes its pending text
        /// and formats, and from then on acts on that text.
        /// </summary>
        internal void Bind(TextPart part)
        {
            int s = Part != null ? Part.SelStart : start;
            int l = Part != null ? Part.SelLength : length;
            Part = part;
            part.Current = this;
            part.SetSelection(s, l);
            if (text != null)
            {
                CharFormat format = part.SelectionFormat().With(ApplyPending);
                int at = part.SelStart;
                part.ReplaceSelection(text, format);
                paragraphFormat?.ApplyRange(part, at, part.SelStart);
            }
            else
            {
                if (HasPendingFormat)
                    part.ApplyFormat(ApplyPending);
                paragraphFormat?.ApplyRange(part, part.SelStart, part.SelStart + part.SelLength);
            }
            text = null;
            bold = italic = strikeout = null;
            underline = null;
            fontName = null;
            fontSize = null;
            foreColor = null;
            paragraphFormat = null;
        }

        /// <summary>Changes the paragraphs of a bound selection, and the format typed next.</summary>
        internal void ApplyParagraph(Action<CharFormat> change)
        {
            TXTextControl.ParagraphFormat.ApplyChange(Part, Part.SelStart, Part.SelStart + Part.SelLength, change);
        }

        private void Insert(ParsedDocument document)
        {
            if (Part == null)
                throw new InvalidOperationException("The selection is not part of a document.");
            int at = Part.SelStart;
            Part.Delete(at, Part.SelLength);
            int before = Part.Length;
            Part.InsertPart(at, document.Body);
            Part.SetSelection(at + (Part.Length - before), 0);
        }

        #endregion
    }

    /// <summary>Paragraph alignment and indents (in twips).</summary>
    public class ParagraphFormat
    {
        private readonly Selection owner;
        private HorizontalAlignment? alignment;
        private int? leftIndent;
        private int? hangingIndent;

        public ParagraphFormat()
        {
        }

        internal ParagraphFormat(Selection owner)
        {
            this.owner = owner;
        }

        public HorizontalAlignment Alignment
        {
            get { return owner != null ? owner.Part.SelectionFormat().Alignment : alignment ?? HorizontalAlignment.Left; }
            set
            {
                if (owner != null)
                    owner.ApplyParagraph(f => f.Alignment = value);
                else
                    alignment = value;
            }
        }

        public int LeftIndent
        {
            get { return owner != null ? owner.Part.SelectionFormat().LeftIndent : leftIndent ?? 0; }
            set
            {
                if (owner != null)
                    owner.ApplyParagraph(f => f.LeftIndent = value);
                else
                    leftIndent = value;
            }
        }

        public int HangingIndent
        {
            get { return owner != null ? owner.Part.SelectionFormat().HangingIndent : hangingIndent ?? 0; }
            set
            {
                if (owner != null)
                    owner.ApplyParagraph(f => f.HangingIndent = value);
                else
                    hangingIndent = value;
            }
        }

        private bool HasValues => alignment.HasValue || leftIndent.HasValue || hangingIndent.HasValue;

        private void Apply(CharFormat f)
        {
            if (alignment.HasValue) f.Alignment = alignment.Value;
            if (leftIndent.HasValue) f.LeftIndent = leftIndent.Value;
            if (hangingIndent.HasValue) f.HangingIndent = hangingIndent.Value;
        }

        internal void ApplyTo(Selection selection)
        {
            if (HasValues)
                selection.ApplyParagraph(Apply);
        }

        internal void ApplyRange(TextPart part, int from, int to)
        {
            if (HasValues)
                ApplyChange(part, from, to, Apply);
        }

        internal static void ApplyChange(TextPart part, int from, int to, Action<CharFormat> change)
        {
            int caret = part.SelStart;
            CharFormat typing = part.FormatAt(caret).With(change);
            part.ApplyParagraph(from, to, change);
            part.Typing = typing;
            part.TypingPos = caret;
        }
    }

    /// <summary>A caret position (0-based); Page is the 1-based page it is on.</summary>
    public class InputPosition
    {
        public InputPosition(int textPosition)
            : this(textPosition, TextFieldPosition.Inside)
        {
        }

        /// <summary>
        /// This stub ignores textFieldPosition and sets Page to 1 whatever the position, whereas TX
        /// Text Control uses textFieldPosition to place the position relative to a text field.
        /// </summary>
        public InputPosition(int textPosition, TextFieldPosition textFieldPosition)
        {
            TextPosition = textPosition;
            Page = 1;
        }

        public int TextPosition { get; }

        public int Page { get; internal set; }
    }
}
