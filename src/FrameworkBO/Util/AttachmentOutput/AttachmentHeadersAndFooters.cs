/*
 * Adds the disclosure header and footer to an RTF or PDF attachment and exposes the result through
 * AttachmentBytes. The attachment type taken from the file name picks the path: RTF is decoded to
 * a string and loaded as rich text, PDF is loaded as binary, and every other type is left
 * untouched. Each path creates a text control, removes empty pages, has AttachmentOutputFormatting
 * add the header and footer, and saves back in the same format. hasBeenUpdated is set only after
 * that save, so AttachmentBytes returns the original bytes until an update has finished.
 */
using System.Collections.Specialized;
using FrameworkBO.FormattingTemplates;
using cyviRix.Framework.Util;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Util;
using TXTextControl;

namespace FrameworkBO.Util.AttachmentOutput
{
	public class AttachmentHeadersAndFooters
	{
		private readonly string fileNameWithExtension;
		private readonly byte[] originalBytes;
		private bool hasBeenUpdated;
		private byte[] updatedBytes;
		private readonly ITextControlFactory _textControlFactory;

		public AttachmentHeadersAndFooters(ITextControlFactory textControlFactory, byte[] bytes, string fileNameWithExtension)
		{
			originalBytes = bytes;
			this.fileNameWithExtension = fileNameWithExtension;
			hasBeenUpdated = false;
			_textControlFactory = textControlFactory;
		}

		/// <summary>
		/// Original bytes until an update has been saved, then the updated bytes.
		/// </summary>
		public byte[] AttachmentBytes => hasBeenUpdated ? updatedBytes : originalBytes;

		public void AddHeadersAndFootersIfMissing(NameValueCollection parameters)
		{
			var fileExtension = AttachmentTypeNormalizer.GetAttachmentTypeFromFileExtension(fileNameWithExtension);
			// Types other than "rtf" and "pdf" match no case, so hasBeenUpdated stays false and
			// the original bytes are returned.
			switch (fileExtension)
			{
				case "rtf":

					// The false flag tells the formatter the input is not PDF, which controls
					// where it puts new lines in the header and footer.
					AddHeaderAndFootersToStringStreamTypeDocument(parameters, StringStreamType.RichTextFormat);
					break;
				case "pdf":

					// The true flag marks PDF input, so new headers start with a new line and new
					// footers end with one.
					AddHeaderAndFootersToBinaryStreamTypeDocument(parameters, BinaryStreamType.AdobePDF);
					break;
			}
		}

		private void AddHeaderAndFootersToStringStreamTypeDocument(NameValueCollection parameters, StringStreamType stringStreamType)
		{
			using (ITextControl textControl = _textControlFactory.Create())
			{
				// The control is created before loading; unlike AttachmentConverter, no font or
				// margins are set here.
				textControl.Create();

				// original content
				var originalContent = EncodingUtil.BytesToString(originalBytes);
				textControl.Load(originalContent, stringStreamType);

				var attachmentOutputFormatting = new AttachmentOutputFormatting(parameters);
				// Empty pages are removed before the header and footer are added.
				attachmentOutputFormatting.RemoveEmptyPages(textControl);

				// header
				attachmentOutputFormatting.AddDisclosureHeaderAndFooter(textControl, false);

				// updated content
				string updatedContent;
				textControl.Save(out updatedContent, stringStreamType);
				// Re-encodes the saved RTF text with EncodingUtil, the reverse of the decoding
				// done at load.
				updatedBytes = EncodingUtil.StringToBytes(updatedContent);
				hasBeenUpdated = true;
			}
		}

		private void AddHeaderAndFootersToBinaryStreamTypeDocument(NameValueCollection parameters, BinaryStreamType binaryStreamType)
		{
			using (ITextControl textControl = _textControlFactory.Create())
			{
				textControl.Create();

				// get existing document properties
				var properties = PdfReaderUtil.GetDocumentPropertiesFromPdf(originalBytes);

				// original content
				textControl.Load(originalBytes, binaryStreamType);

				// Properties are read from the original PDF before loading, so they can be passed
				// back in when saving.
				var attachmentOutputFormatting = new AttachmentOutputFormatting(parameters);
				attachmentOutputFormatting.RemoveEmptyPages(textControl);

				// header
				attachmentOutputFormatting.AddDisclosureHeaderAndFooter(textControl, true);

				// property retention for the save if exists
				if (!string.IsNullOrEmpty(properties.Title))
				{
					// Properties are kept only when the original has a title; then a null or empty
					// subject or author becomes "" and the creation date is copied as read.
					// Without a title, all of them are dropped.
					var saveSettings = new SaveSettings
					{
						DocumentTitle = properties.Title,
						DocumentSubject = string.IsNullOrEmpty(properties.Subject) ? "" : properties.Subject,
						Author = string.IsNullOrEmpty(properties.Author) ? "" : properties.Author,
						CreationDate = properties.CreationDate
					};
					textControl.Save(out updatedBytes, binaryStreamType, saveSettings);
				}
				else
				{
					// updated content
					textControl.Save(out updatedBytes, binaryStreamType);
				}

				// Set after either save branch, so AttachmentBytes switches to the saved PDF.
				hasBeenUpdated = true;
			}
		}
	}
}
