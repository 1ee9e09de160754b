namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Converts an attachment to PDF; a file of another type comes back with its own bytes and name.
    /// </summary>
    public interface IAttachmentConverterService
    {
        /// <summary>A Word document (.doc or .docx) to PDF.</summary>
        IConvertedAttachment ConvertDocToPdf(byte[] bytes, string origFileNameWithExtension);

        /// <summary>An RTF document to PDF.</summary>
        IConvertedAttachment ConvertRtfToPdf(byte[] bytes, string origFileNameWithExtension);
    }
}
