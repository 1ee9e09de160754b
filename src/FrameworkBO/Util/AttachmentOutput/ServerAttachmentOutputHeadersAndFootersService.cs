/*
 * Exposes AttachmentHeadersAndFooters as a service: each call builds one for the given bytes and
 * name, adds the headers and footers, and returns the resulting bytes. For types other than RTF
 * and PDF, these are the input bytes.
 */
using cyviRix.FrameworkBO.Interfaces;
using System.Collections.Specialized;

namespace FrameworkBO.Util.AttachmentOutput
{
	public class ServerAttachmentOutputHeadersAndFootersService : IAttachmentOutputHeadersAndFootersService
	{
		private readonly ITextControlFactory _textControlFactory;

		public ServerAttachmentOutputHeadersAndFootersService(ITextControlFactory textControlFactory)
		{
			_textControlFactory = textControlFactory;
		}

		public byte[] AddHeadersAndFootersIfMissing(NameValueCollection parameters, byte[] bytes, string fileNameWithExtension)
		{
			var headersAndFooters = new AttachmentHeadersAndFooters(_textControlFactory, bytes, fileNameWithExtension);
			headersAndFooters.AddHeadersAndFootersIfMissing(parameters);
			return headersAndFooters.AttachmentBytes;
		}
	}
}
