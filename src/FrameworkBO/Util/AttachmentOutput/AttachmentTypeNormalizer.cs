using System;
using cyviRix.Prm.BusinessObject;
using cyviRix.Framework.Util;

namespace FrameworkBO.Util.AttachmentOutput
{
    /// <summary>
    /// Maps content types and file extensions, with or without a leading dot and in any case, onto
    /// one lower-case name per format. Callers can then compare against short literals such as
    /// "jpg" or "rtf".
    /// </summary>
    public static class AttachmentTypeNormalizer
    {
        /// <summary>
        /// Gets the attachment type of the BO (before it is porcessed).
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <returns>Normalized attachment type</returns>
        public static string GetAttachmentType(Attachment attachment)
        {
            // A non-empty CDA section identifier overrides any content type or extension the
            // attachment carries.
            if (attachment.CDASectionUid != Guid.Empty)
            {
                return "ccd";
            }

            // The stored content type takes precedence. The file extension is used only when the
            // content type is null or empty.
            var type = !string.IsNullOrEmpty(attachment.AttachmentContentType)
                           ? attachment.AttachmentContentType
                           : attachment.FileExtension;
            return GetNormalizedAttachmentType(type);
        }

        /// <summary>
        /// Gets the type of the attachment from file extension *including* the dot.
        /// </summary>
        /// <param name="fileNameWithExtension">The file name with extension.</param>
        /// <returns>normalized extension</returns>
        public static string GetAttachmentTypeFromFileExtension(string fileNameWithExtension)
        {
            // The extension is passed on with or without its dot, since both forms map to the same
            // normalized value.
            var extension = FileNameHelper.GetExtensionFromFileName(fileNameWithExtension);
            return GetNormalizedAttachmentType(extension);
        }

        /// <summary>
        /// Determines whether the given file is DOC or DOCX type attachment.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// 	<c>true</c> if the given attachment is DOC type otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDocTypeAttachment(string fileName)
        {
            string extension = GetAttachmentTypeFromFileExtension(fileName);
            // Relies on normalization, so ".DOC" and "Docx" are matched here as well.
            if (extension == "doc" || extension == "docx")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether given fileName is image type.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// 	<c>true</c> if the given fileName is image type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsImageTypeAttachment(string fileName)
        {
            string extension = GetAttachmentTypeFromFileExtension(fileName);
            // Only the normalized short forms come in here. For example, ".JPEG" has already
            // become "jpg" and ".tiff" has become "tif".
            switch (extension)
            {
                case "jpg":
                case "jpeg":
                case "bmp":
                case "gif":
                case "png":
                case "tiff":
                case "tif":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the given file is RTF type attachment.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// 	<c>true</c> if the given attachment is RTF type otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRtfTypeAttachment(string fileName)
        {
            string extension = GetAttachmentTypeFromFileExtension(fileName);
            if (extension == "rtf")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the normalized attachment type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>Normalized attachment type</returns>
        public static string GetNormalizedAttachmentType(string type)
        {
            // Null, empty or whitespace-only input returns an empty string, never null, so callers
            // can compare the result without a null check.
            if (string.IsNullOrWhiteSpace(type))
            {
                return string.Empty;
            }

            // Document types
            switch (type.ToLower())
            {
                case "rtf":
                case ".rtf":
                    return "rtf";
                case "doc":
                case ".doc":
                    return "doc";
                case "docx":
                case ".docx":
                    return "docx";
                case "pdf":
                case ".pdf":
                    return "pdf";
                case "xml":
                case ".xml":
                    return "xml";
                case "html":
                case "htm":
                case ".html":
                case ".htm":
                    return "html";
                case "ccd":
                case ".ccd":
                    return "ccd";
                case "txt":
                case ".txt":
                    return "txt";

                // Image types
                case "jpg":
                case "jpeg":
                case ".jpg":
                case ".jpeg":
                    return "jpg";
                case "bmp":
                case ".bmp":
                    return "bmp";
                case "gif":
                case ".gif":
                    return "gif";
                case "png":
                case ".png":
                    return "png";
                case "tiff":
                case ".tiff":
                case "tif":
                case ".tif":
                    return "tif";
            }

            // As is
            return type;
        }
    }
}
