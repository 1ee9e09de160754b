/*
 * Pairs an HTML string with the image attachments it embeds, each holding a file name, base64
 * content, type, disposition and content id. The properties have private setters, so the HTML and
 * attachment values are fixed at construction, though the attachment list itself can still be
 * changed by callers.
 */
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Services.HtmlTransformation.Models
{
	public class HtmlEmbeddedImageParts
	{
		public List<HtmlImageAttachment> HtmlAttachments { get; private set; } = new List<HtmlImageAttachment>();

		public HtmlEmbeddedImageParts(string htmlContent, List<HtmlImageAttachment> attachments = null)
		{
			HtmlContent = htmlContent;
			// This assignment overrides the initializer, so an empty list is used when no attachments
			// are passed.
			HtmlAttachments = attachments ?? new List<HtmlImageAttachment>();
		}

		public string HtmlContent { get; private set; }

		/// <summary>
		/// Holds one embedded image; the CID is the id that the HTML can use to refer to this
		/// attachment.
		/// </summary>
		public class HtmlImageAttachment
		{
			public string FileName { get; private set; }

			public string Base64Content { get; private set; }

			public string Type { get; private set; }

			public string Disposition { get; private set; }

			public string CID { get; private set; }

			public HtmlImageAttachment(string fileName, string base64Content, string type, string disposition, string cid)
			{
				FileName = fileName;
				Base64Content = base64Content;
				Type = type;
				Disposition = disposition;
				CID = cid;
			}
		}
	}
}
