using System;
using System.Drawing;
using TXTextControl;

namespace FrameworkBO.FormattingTemplates
{
    /// <summary>
    /// A TX Text Control document as the template interpreter and the attachment output fill and
    /// save it: the windowless server control (PrmServerTextControl) or an on-screen one.
    /// </summary>
    public interface ITextControl : IDisposable
    {
        /// <summary>True for the windowless server control, which has no size, view mode or clipboard.</summary>
        bool IsServerTextControl { get; }

        bool IsEditMode { get; }

        /// <summary>Any value the owner keeps with the control; the interpreter stores its generation uid here.</summary>
        object Tag { get; set; }

        Size Size { get; set; }

        ViewMode ViewMode { get; set; }

        bool Visible { get; set; }

        InputPosition InputPosition { get; set; }

        MeasuringUnit PageUnit { get; set; }

        PageSize PageSize { get; set; }

        PageMargins PageMargins { get; set; }

        string Text { get; set; }

        Font Font { get; set; }

        HeaderFooterCollection HeadersAndFooters { get; }

        int Pages { get; }

        SectionCollection Sections { get; }

        Selection Selection { get; set; }

        TextFieldCollection TextFields { get; }

        TableCollection Tables { get; }

        LineCollection Lines { get; }

        ImageCollection Images { get; }

        DocumentTargetCollection DocumentTargets { get; }

        DocumentLinkCollection DocumentLinks { get; }

        HypertextLinkCollection HypertextLinks { get; }

        TextCharCollection TextChars { get; }

        /// <summary>A new, empty control of the same kind.</summary>
        ITextControl Clone();

        void Paste(ClipboardFormat format);

        void Paste();

        /// <summary>Deletes the selected text.</summary>
        void Clear();

        PageCollection GetPages();

        bool Create();

        void Select(int start, int length);

        void Append(string stringData, StringStreamType stringStreamType, AppendSettings appendSettings);

        void Append(byte[] byteData, BinaryStreamType binaryStreamType, AppendSettings appendSettings);

        void Save(out string stringData, StringStreamType stringStreamType);

        void Save(out byte[] binaryData, BinaryStreamType binaryStreamType);

        void Save(out byte[] binaryData, BinaryStreamType binaryStreamType, SaveSettings saveSettings);

        void Load(byte[] binaryData, BinaryStreamType binaryStreamType);

        void Load(string stringData, StringStreamType stringStreamType);

        /// <summary>Finds text from a position and selects it; -1 when it is not found.</summary>
        int Find(string text, int start, FindOptions findOptions);
    }
}
