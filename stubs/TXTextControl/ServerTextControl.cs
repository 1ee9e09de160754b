// Stand-in for TX Text Control (a commercial document engine that cannot be had): the windowless ServerTextControl — a plain document that loads and saves RTF, HTML, plain text and PDF (PDF through PDFsharp, HTML through RtfPipe).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TXTextControl
{
    public class ServerTextControl : IDisposable
    {
        internal readonly TextPart Body;
        internal TextPart Active;
        private readonly TextFieldCollection textFields;
        private readonly TableCollection tables;
        private readonly SectionCollection sections;
        private readonly LineCollection lines;
        private readonly ImageCollection images;
        private readonly DocumentTargetCollection documentTargets;
        private readonly DocumentLinkCollection documentLinks;
        private readonly HypertextLinkCollection hypertextLinks;
        private readonly TextCharCollection textChars;
        private PageSize pageSize = new PageSize(850, 1100);
        private PageMargins pageMargins = new PageMargins(100, 100, 100, 100);
        private System.Drawing.Font font;
        private CharFormat defaultFormat;
        private DocumentLayout layout;

        public ServerTextControl()
        {
            Body = new TextPart(this);
            Active = Body;
            textFields = new TextFieldCollection(Body);
            tables = new TableCollection(this);
            sections = new SectionCollection(this);
            lines = new LineCollection(this);
            images = new ImageCollection(this);
            documentTargets = new DocumentTargetCollection(this);
            documentLinks = new DocumentLinkCollection(this);
            hypertextLinks = new HypertextLinkCollection(this);
            textChars = new TextCharCollection(this);
            pageSize.Owner = this;
            pageMargins.Owner = this;
            InsertSection(0, null);
        }

        /// <summary>Nothing to set up: the control is ready as soon as it is made.</summary>
        public bool Create()
        {
            return true;
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas the real ServerTextControl releases the
        /// resources it holds.
        /// </summary>
        public void Dispose()
        {
        }

        #region Document properties

        public string Text
        {
            get { return Body.Text; }
            set
            {
                Reset();
                Body.Insert(0, value ?? string.Empty, DefaultFormat());
            }
        }

        public System.Drawing.Font Font
        {
            get { return font; }
            set
            {
                font = value;
                defaultFormat = null;
                Invalidate();
            }
        }

        /// <summary>
        /// In this stub PageUnit is only stored: PageSize and PageMargins stay in hundredths of an
        /// inch whatever it is set to, unlike the real control, where this property sets the unit
        /// they are measured in.
        /// </summary>
        public MeasuringUnit PageUnit { get; set; }

        /// <summary>In hundredths of an inch; letter size by default.</summary>
        public PageSize PageSize
        {
            get { return pageSize; }
            set
            {
                pageSize = value ?? new PageSize(850, 1100);
                pageSize.Owner = this;
                Invalidate();
            }
        }

        /// <summary>In hundredths of an inch.</summary>
        public PageMargins PageMargins
        {
            get { return pageMargins; }
            set
            {
                pageMargins = value ?? new PageMargins(100, 100, 100, 100);
                pageMargins.Owner = this;
                Invalidate();
            }
        }

        public Selection Selection
        {
            get { return Active.Current ?? (Active.Current = new Selection(Active)); }
            set
            {
                Active = Body;
                value?.Bind(Body);
            }
        }

        public InputPosition InputPosition
        {
            get { return new InputPosition(Body.SelStart) { Page = GetLayout().PageOf(Body.SelStart) }; }
            set
            {
                Active = Body;
                if (value != null)
                    Body.SetSelection(value.TextPosition, 0);
            }
        }

        public TextFieldCollection TextFields => textFields;

        public TableCollection Tables => tables;

        public SectionCollection Sections => sections;

        /// <summary>The headers and footers of the first section.</summary>
        public HeaderFooterCollection HeadersAndFooters => sections.Items()[0].HeadersAndFooters;

        public LineCollection Lines => lines;

        public ImageCollection Images => images;

        public DocumentTargetCollection DocumentTargets => documentTargets;

        public DocumentLinkCollection DocumentLinks => documentLinks;

        public HypertextLinkCollection HypertextLinks => hypertextLinks;

        public TextCharCollection TextChars => textChars;

        public int Pages => GetLayout().Pages.Count;

        public PageCollection GetPages()
        {
            return new PageCollection(GetLayout().Pages.Select(p => new Page(this, p)).ToList());
        }

        #endregion

        #region Editing

        public void Select(int start, int length)
        {
            Active = Body;
            Body.SetSelection(start, length);
        }

        /// <summary>Deletes the selected text.</summary>
        public void Clear()
        {
            Active = Body;
            Body.ReplaceSelection(string.Empty);
        }

        public int Find(string text, int start, FindOptions options)
        {
            Active = Body;
            return Body.Find(text, start, options);
        }

        #endregion

        #region Load, append and save

        public void Load(string stringData, StringStreamType stringStreamType)
        {
            LoadDocument(DocumentReader.Read(stringData, stringStreamType));
        }

        public void Load(byte[] binaryData, BinaryStreamType binaryStreamType)
        {
            LoadDocument(DocumentReader.Read(binaryData, binaryStreamType));
        }

        /// <summary>Adds the document at the end of the text.</summary>
        public void Append(string stringData, StringStreamType stringStreamType, AppendSettings appendSettings)
        {
            // The appendSettings argument is ignored in this stub, so the document is always
            // joined straight onto the end, while the real control follows settings such as
            // starting a new section or paragraph.
            Body.InsertPart(Body.Length, DocumentReader.Read(stringData, stringStreamType).Body);
        }

        public void Append(byte[] byteData, BinaryStreamType binaryStreamType, AppendSettings appendSettings)
        {
            // As in the string overload, appendSettings is ignored in this stub.
            Body.InsertPart(Body.Length, DocumentReader.Read(byteData, binaryStreamType).Body);
        }

        public void Save(out string stringData, StringStreamType stringStreamType)
        {
            switch (stringStreamType)
            {
                case StringStreamType.RichTextFormat:
                    stringData = RtfWriter.Write(this);
                    break;
                case StringStreamType.HTMLFormat:
                    stringData = RtfPipe.Rtf.ToHtml(RtfWriter.Write(this));
                    break;
                default:
                    stringData = PlainTextWriter.Write(Body, 0, Body.Length);
                    break;
            }
        }

        public void Save(out byte[] binaryData, BinaryStreamType binaryStreamType)
        {
            Save(out binaryData, binaryStreamType, null);
        }

        public void Save(out byte[] binaryData, BinaryStreamType binaryStreamType, SaveSettings saveSettings)
        {
            switch (binaryStreamType)
            {
                case BinaryStreamType.AdobePDF:
                    binaryData = PdfWriter.Write(this, saveSettings);
                    break;
                // The real control's internal formats are its own binary formats; this stub writes
                // RTF encoded as UTF-8 instead, so such data only loads back where RTF is read.
                case BinaryStreamType.InternalFormat:
                case BinaryStreamType.InternalUnicodeFormat:
                    binaryData = Encoding.UTF8.GetBytes(RtfWriter.Write(this));
                    break;
                // Only PDF and the two internal formats are written in this stub; the real control
                // also saves Word formats, which throw here.
                default:
                    throw new NotSupportedException("The TX Text Control stand-in does not write " + binaryStreamType + " documents.");
            }
        }

        #endregion

        #region Internals

        internal CharFormat DefaultFormat()
        {
            if (defaultFormat == null)
            {
                defaultFormat = new CharFormat();
                if (font != null)
                {
                    defaultFormat.FontName = font.Name;
                    defaultFormat.FontSize = (int)Math.Round(font.SizeInPoints * 20);
                }
            }
            return defaultFormat;
        }

        internal void Invalidate()
        {
            layout = null;
        }

        internal DocumentLayout GetLayout()
        {
            return layout ?? (layout = Layout.Build(this));
        }

        /// <summary>Starts a section at a position of the main text (the first section always starts at 0).</summary>
        internal Section InsertSection(int pos, ParsedSection parsed)
        {
            Section existing = Body.Owners<Section>(SpanKind.Section).FirstOrDefault(s => s.Span.Pos == pos);
            Section section = existing ?? new Section(this);
            if (parsed != null)
            {
                section.Format.BreakKind = parsed.BreakKind;
                foreach (KeyValuePair<HeaderFooterType, TextPart> header in parsed.Headers)
                    section.HeadersAndFooters.Load(header.Key, header.Value);
            }
            if (existing == null)
                Body.AddSpan(section.Span, pos, 0);
            return section;
        }

        /// <summary>Empties the document: no text, one section without headers.</summary>
        private void Reset()
        {
            Body.Chars.Clear();
            Body.Formats.Clear();
            foreach (Span span in Body.Spans)
                span.Part = null;
            Body.Spans.Clear();
            Body.SetSelection(0, 0);
            Active = Body;
            InsertSection(0, null);
            Invalidate();
        }

        private void LoadDocument(ParsedDocument document)
        {
            Reset();
            Section first = sections.Items()[0];
            first.Format.BreakKind = document.Sections[0].BreakKind;
            foreach (KeyValuePair<HeaderFooterType, TextPart> header in document.Sections[0].Headers)
                first.HeadersAndFooters.Load(header.Key, header.Value);
            Body.InsertPart(0, document.Body);
            Body.SetSelection(0, 0);
        }

        #endregion
    }
}
