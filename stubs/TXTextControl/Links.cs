// Stand-in for TX Text Control (a commercial document engine that cannot be had): links and targets, single characters, and the page and save settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TXTextControl
{
    /// <summary>A named place in the text that document links point to.</summary>
    public class DocumentTarget
    {
        internal readonly Span Span;

        public DocumentTarget(string targetName)
        {
            TargetName = targetName;
            Span = new Span(SpanKind.Target, this);
        }

        public string TargetName { get; }
    }

    public class DocumentTargetCollection
    {
        private readonly ServerTextControl control;

        internal DocumentTargetCollection(ServerTextControl control)
        {
            this.control = control;
        }

        /// <summary>Places the target at the input position; false when a target is there already.</summary>
        public bool Add(DocumentTarget documentTarget)
        {
            TextPart body = control.Body;
            int at = body.SelStart;
            if (body.Spans.Any(s => s.Kind == SpanKind.Target && s.Pos == at))
                return false;
            body.AddSpan(documentTarget.Span, at, 0);
            return true;
        }
    }

    /// <summary>Text that links to a target; Start is 1-based.</summary>
    public class DocumentLink
    {
        internal readonly Span Span;

        public DocumentLink(string text, DocumentTarget documentTarget)
        {
            Text = text ?? string.Empty;
            DocumentTarget = documentTarget;
            Span = new Span(SpanKind.Link, this);
        }

        public string Text { get; }

        public DocumentTarget DocumentTarget { get; }

        public int Start => Span.Part != null ? Span.Pos + 1 : 0;

        public int Length => Span.Part != null ? Span.Len : 0;
    }

    public class DocumentLinkCollection
    {
        private readonly ServerTextControl control;

        internal DocumentLinkCollection(ServerTextControl control)
        {
            this.control = control;
        }

        /// <summary>Writes the link's text at the input position.</summary>
        public bool Add(DocumentLink documentLink)
        {
            string target = "#" + (documentLink.DocumentTarget?.TargetName ?? string.Empty);
            control.Body.InsertLink(documentLink.Span, documentLink.Text, target);
            return true;
        }

        public ItemEnumerator<DocumentLink> GetEnumerator()
        {
            return new ItemEnumerator<DocumentLink>(control.Body.Owners<DocumentLink>(SpanKind.Link));
        }
    }

    /// <summary>Text that links to an address outside the document.</summary>
    public class HypertextLink
    {
        internal readonly Span Span;

        public HypertextLink(string text, string target)
        {
            Text = text ?? string.Empty;
            Target = target ?? string.Empty;
            Span = new Span(SpanKind.Link, this);
        }

        public string Text { get; }

        public string Target { get; }
    }

    public class HypertextLinkCollection
    {
        private readonly ServerTextControl control;

        internal HypertextLinkCollection(ServerTextControl control)
        {
            this.control = control;
        }

        /// <summary>Writes the link's text in place of the selection.</summary>
        public bool Add(HypertextLink hypertextLink)
        {
            control.Body.InsertLink(hypertextLink.Span, hypertextLink.Text, hypertextLink.Target);
            return true;
        }
    }

    public class TextCharCollection
    {
        private readonly ServerTextControl control;

        internal TextCharCollection(ServerTextControl control)
        {
            this.control = control;
        }

        /// <summary>Types one character at the input position.</summary>
        public bool Add(char character)
        {
            control.Active = control.Body;
            control.Body.ReplaceSelection(character.ToString());
            return true;
        }
    }

    /// <summary>Document information written into a PDF.</summary>
    public class SaveSettings
    {
        public string DocumentTitle { get; set; }

        public string DocumentSubject { get; set; }

        public string Author { get; set; }

        public DateTime CreationDate { get; set; }

        public string[] DocumentKeywords { get; set; }
    }

    /// <summary>In hundredths of an inch.</summary>
    public class PageSize
    {
        internal ServerTextControl Owner;
        private double width;
        private double height;

        public PageSize()
        {
        }

        public PageSize(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        public double Width
        {
            get { return width; }
            set
            {
                width = value;
                Owner?.Invalidate();
            }
        }

        public double Height
        {
            get { return height; }
            set
            {
                height = value;
                Owner?.Invalidate();
            }
        }
    }

    /// <summary>In hundredths of an inch.</summary>
    public class PageMargins
    {
        internal ServerTextControl Owner;
        private double left;
        private double top;
        private double right;
        private double bottom;

        public PageMargins()
        {
        }

        public PageMargins(double left, double top, double right, double bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public double Left
        {
            get { return left; }
            set { left = value; Owner?.Invalidate(); }
        }

        public double Top
        {
            get { return top; }
            set { top = value; Owner?.Invalidate(); }
        }

        public double Right
        {
            get { return right; }
            set { right = value; Owner?.Invalidate(); }
        }

        public double Bottom
        {
            get { return bottom; }
            set { bottom = value; Owner?.Invalidate(); }
        }
    }
}
