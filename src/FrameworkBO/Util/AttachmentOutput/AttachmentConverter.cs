/*
 * Converts one attachment's bytes to PDF through a text control and holds both the original and
 * converted data. Each Convert method first checks the type implied by the original file name and
 * returns with nothing changed when it does not match, so the properties keep reporting the
 * original bytes and name. When the type matches, CreateTextControl builds a configured control,
 * the original data is loaded, and the PDF is saved straight into convertedAttachmentBytes.
 * DocumentHasBeenConverted then sets the ".pdf" name and switches both public properties over to
 * the converted values.
 */
using FrameworkBO.FormattingTemplates.TXTextControlServices;
using cyviRix.Framework.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TXTextControl;
using ViewMode = TXTextControl.ViewMode;

namespace FrameworkBO.Util.AttachmentOutput
{
	public class AttachmentConverter : cyviRix.FrameworkBO.Interfaces.IConvertedAttachment
	{
		protected readonly byte[] originalAttachmemtBytes;
		protected readonly string originalFileNameWithExtension;
		protected byte[] convertedAttachmentBytes;
		protected string convertedFileNameWithExtension;
		/// <summary>
		/// Picks which pair of fields AttachmentBytes and FileNameWithExtension return; only
		/// DocumentHasBeenConverted sets it, after a PDF save has returned.
		/// </summary>
		protected bool hasBeenConverted;
		protected readonly TXTextControlFormattingService _formattingService;
		protected readonly cyviRix.FrameworkBO.Interfaces.ITextControlFactory _textControlFactory;

		public AttachmentConverter(cyviRix.FrameworkBO.Interfaces.ITextControlFactory textControlFactory, byte[] bytes, string origFileNameWithExtension)
		{
			// Only the bytes are checked here; the file name is stored as given and used later for
			// the type checks and the new name.
			if (bytes == null)
				throw new ArgumentNullException("bytes", "attachment data is missing");

			originalAttachmemtBytes = bytes;
			originalFileNameWithExtension = origFileNameWithExtension;
			hasBeenConverted = false;
			convertedAttachmentBytes = null;
			convertedFileNameWithExtension = string.Empty;
			_formattingService = new TXTextControlFormattingService();
			_textControlFactory = textControlFactory;
		}

		/// <summary>
		/// Returns the original bytes until a conversion has completed, and the PDF bytes after it.
		/// </summary>
		public byte[] AttachmentBytes => hasBeenConverted ? convertedAttachmentBytes : originalAttachmemtBytes;

		public string FileNameWithExtension => hasBeenConverted ? convertedFileNameWithExtension : originalFileNameWithExtension;

        /// <summary>
        /// Doc to PDF conversion.
        /// </summary>
        public void ConvertDocToPdf()
        {
            if (!AttachmentTypeNormalizer.IsDocTypeAttachment(originalFileNameWithExtension))
                return;

            using (var textControl = CreateTextControl())
            {
                // Doc and docx both pass the type check above, so the load format has to come from
                // the file's leading bytes.
                var binaryStreamType = GetBinaryStreamTypeForDocTypeFile(originalAttachmemtBytes);
                textControl.Load(originalAttachmemtBytes, binaryStreamType);
                textControl.Save(out convertedAttachmentBytes, BinaryStreamType.AdobePDF);
                // Reached only when Load and Save did not throw; if either throws, the flag stays
                // false and the properties keep returning the original data.
                DocumentHasBeenConverted();
            }
        }

        /// <summary>
        /// RTF to PDF conversion.  Symbol fonts are fixed before the document is saved as PDF.
        /// </summary>
		public void ConvertRtfToPdf()
		{
			if (!AttachmentTypeNormalizer.IsRtfTypeAttachment(originalFileNameWithExtension))
				return;

            using (FrameworkBO.FormattingTemplates.ITextControl textControl = CreateTextControl())
            {
                // RTF is loaded as text, so the bytes are decoded to a string first.
                var rtfText = EncodingUtil.BytesToString(originalAttachmemtBytes);
                textControl.Load(rtfText, StringStreamType.RichTextFormat);
                // Fonts are fixed after the load and before the save, so the PDF is written with
                // the corrected fonts.
                _formattingService.FixSymbolFonts(textControl);
                textControl.Save(out convertedAttachmentBytes, BinaryStreamType.AdobePDF);
                DocumentHasBeenConverted();
            }
        }

        protected void UpdateFileName()
		{
			// Derives the converted name from the original name with the ".pdf" extension.
			convertedFileNameWithExtension = FileNameHelper.CreateFileNameWithNewExtension(originalFileNameWithExtension, ".pdf", true);
		}

        protected void DocumentHasBeenConverted()
        {
            // The name is set before the flag, so the properties never report converted state
            // together with the empty initial name.
            UpdateFileName();
            hasBeenConverted = true;
        }

        /// <summary>
        /// Virtual, so a derived class can supply a differently set-up control. Font and margins
        /// are set before Create(), and the caller owns the returned control and disposes it.
        /// </summary>
        protected virtual FrameworkBO.FormattingTemplates.ITextControl CreateTextControl()
        {
            FrameworkBO.FormattingTemplates.ITextControl textControl = _textControlFactory.Create();
            textControl.Font = new Font("Arial", 10);
            // All four sides get the same margin.
            textControl.PageMargins = new PageMargins { Bottom = 79.03, Left = 79.03, Right = 79.03, Top = 79.03 };
            textControl.Create();
            return textControl;
        }

        /// <summary>
        /// When converting to PDF the property to use needs to be set based on
        /// the document source type.  Doc or .docx.  If not set properly
        /// the output will be corrupt.
        /// </summary>
        protected BinaryStreamType GetBinaryStreamTypeForDocTypeFile(IList<byte> context)
        {
            //.docx starts with --> Hex: 50 4B 03 04
            if (context[0] == 0x50 && context[1] == 0x4B) return BinaryStreamType.WordprocessingML;

            //Word (.doc) file starts with --> Hex: D0 CF 11 E0 A1 B1 1A E1
            return BinaryStreamType.MSWord;
        }
    }
}
