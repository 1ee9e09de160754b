/*
 * Exposes AttachmentConverter as IAttachmentConverterService: each call makes a converter for the
 * given bytes and name, runs one conversion, and returns the converter itself. Its properties then
 * report the PDF, or the original data when the name's type does not match.
 */
using cyviRix.FrameworkBO.Interfaces;

namespace FrameworkBO.Util.AttachmentOutput
{
	public class ServerAttachmentConverterService : IAttachmentConverterService
	{
		private readonly ITextControlFactory _textControlFactory;

		public ServerAttachmentConverterService(ITextControlFactory textControlFactory)
		{
			_textControlFactory = textControlFactory;
		}

		public IConvertedAttachment ConvertDocToPdf(byte[] bytes, string origFileNameWithExtension)
		{
			// Null bytes make the AttachmentConverter constructor throw ArgumentNullException
			// before any conversion.
			var iConvertedAttachment = new AttachmentConverter(_textControlFactory, bytes, origFileNameWithExtension);
			iConvertedAttachment.ConvertDocToPdf();
			return iConvertedAttachment;
		}

		public IConvertedAttachment ConvertRtfToPdf(byte[] bytes, string origFileNameWithExtension)
		{
			var iConvertedAttachment = new AttachmentConverter(_textControlFactory, bytes, origFileNameWithExtension);
			iConvertedAttachment.ConvertRtfToPdf();
			return iConvertedAttachment;
		}
	}
}
