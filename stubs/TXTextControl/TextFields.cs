// Stand-in for TX Text Control (a commercial document engine that cannot be had): text fields — named ranges of the text, read from and written to RTF as MERGEFIELD fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TXTextControl
{
    /// <summary>A named range of text. Start is 1-based, like the other document positions.</summary>
    public class TextField
    {
        internal readonly Span Span;
        private string name = string.Empty;

        internal TextField(string name)
        {
            Span = new Span(SpanKind.Field, this);
            Name = name;
            Editable = true;
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        public int ID { get; set; }

        public bool Editable { get; set; }

        public int Start => Span.Part != null ? Span.Pos + 1 : 0;

        public int Length => Span.Part != null ? Span.Len : 0;

        /// <summary>The field's text; setting it replaces the text, which keeps the format of the old text.</summary>
        public string Text
        {
            get { return Span.Part != null ? Span.Part.Chars.ToString(Span.Pos, Span.Len) : string.Empty; }
            set
            {
                TextPart part = Span.Part;
                if (part == null)
                    return;
                CharFormat format = Span.Len > 0 ? part.Formats[Span.Pos] : part.FormatAt(Span.Pos);
                if (format.Link != null)
                    format = format.With(f => f.Link = null);
                part.Delete(Span.Pos, Span.Len, Span);
                part.Insert(Span.Pos, value ?? string.Empty, format, Span);
            }
        }
    }

    /// <summary>The text fields of one text (the main text, or a header or footer), in text order.</summary>
    public class TextFieldCollection : IEnumerable
    {
        private readonly TextPart part;

        internal TextFieldCollection(TextPart part)
        {
            this.part = part;
        }

        public int Count => Items().Count;

        internal List<TextField> Items()
        {
            return part.Owners<TextField>(SpanKind.Field);
        }

        /// <summary>Enumerates the fields present when it was made, so fields may change meanwhile.</summary>
        public ItemEnumerator<TextField> GetEnumerator()
        {
            return new ItemEnumerator<TextField>(Items());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public TextField GetItem(int id)
        {
            return Items().FirstOrDefault(f => f.ID == id);
        }

        /// <summary>Removes the field with its text.</summary>
        public void Remove(TextField textField)
        {
            if (textField == null || textField.Span.Part != part)
                return;
            part.Delete(textField.Span.Pos, textField.Span.Len);
            part.RemoveSpan(textField.Span);
        }
    }
}
