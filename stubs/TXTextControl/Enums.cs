// Stand-in for TX Text Control (a commercial document engine that cannot be had): the enumerations and constants its callers name.
using System;

namespace TXTextControl
{
    /// <summary>Text formats a document is loaded from and saved to as a string.</summary>
    public enum StringStreamType
    {
        RichTextFormat,
        HTMLFormat,
        PlainText
    }

    /// <summary>Binary formats; the internal formats are the stand-in's own RTF as bytes.</summary>
    public enum BinaryStreamType
    {
        InternalFormat,
        InternalUnicodeFormat,
        AdobePDF,
        MSWord,
        WordprocessingML
    }

    [Flags]
    public enum AppendSettings
    {
        None = 0,
        DuplicateNamedObjects = 1
    }

    public enum SectionBreakKind
    {
        BeginAtNewPage,
        BeginAtNewLine
    }

    [Flags]
    public enum HeaderFooterType
    {
        Header = 1,
        FirstPageHeader = 2,
        Footer = 4,
        FirstPageFooter = 8,
        All = Header | FirstPageHeader | Footer | FirstPageFooter
    }

    /// <summary>How a page number field shows its number: digits, Roman numerals or capital letters.</summary>
    public enum NumberFormat
    {
        Unicoded,
        NumberRoman,
        CapitalLetters
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    [Flags]
    public enum FindOptions
    {
        None = 0,
        MatchCase = 1,
        WholeWord = 2,
        Reverse = 4
    }

    public enum FontUnderlineStyle
    {
        None,
        Single,
        SingleDot,
        SingleThick,
        SingleLine
    }

    public enum ImageInsertionMode
    {
        InsertInline
    }

    public enum ImageSaveMode
    {
        File
    }

    /// <summary>Where text typed at a field boundary goes.</summary>
    public enum TextFieldPosition
    {
        Inside,
        BeforeText
    }

    public enum ClipboardFormat
    {
        MSWord
    }

    public enum ViewMode
    {
        DraftView
    }

    /// <summary>The unit of page sizes and margins: hundredths of an inch.</summary>
    public enum MeasuringUnit
    {
        HundredthsOfAnInch
    }

    public static class ControlChars
    {
        /// <summary>A paragraph end.</summary>
        public const char Line = '\n';
    }
}
