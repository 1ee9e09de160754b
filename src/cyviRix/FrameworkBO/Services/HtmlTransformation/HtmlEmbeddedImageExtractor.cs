using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using cyviRix.FrameworkBO.Services.HtmlTransformation.Interfaces;
using cyviRix.FrameworkBO.Services.HtmlTransformation.Models;

namespace cyviRix.FrameworkBO.Services.HtmlTransformation
{
    /// <summary>
    /// Takes the images embedded in an HTML message as data URIs (src="data:image/png;base64,...") out
    /// into inline attachments: the Base64 content without its "data:image/png;base64," part, a file
    /// name with the extension taken from that part, and a content id that the img now refers to
    /// (src="cid:image1"). Images given by address stay as they are.
    /// </summary>
    public class HtmlEmbeddedImageExtractor : IHtmlEmbeddedImageExtractor
    {
        private static readonly Regex EmbeddedImage = new Regex(@"^\s*data:image/(?<extension>[\w.+-]+);base64,(?<content>.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Names the embedded images image1, image2... in document order; each src is set to its
        /// "cid:" reference.
        /// </summary>
        public List<HtmlEmbeddedImageParts.HtmlImageAttachment> AlterXmlAttributesAndCreateAttachments(XmlNodeList imageSourceAttributes)
        {
            var attachments = new List<HtmlEmbeddedImageParts.HtmlImageAttachment>();
            foreach (XmlNode source in imageSourceAttributes)
            {
                MatchCollection matches = EmbeddedImage.Matches(source.Value ?? string.Empty);
                if (matches.Count == 0)
                {
                    continue;
                }

                string imageName = "image" + (attachments.Count + 1);
                attachments.Add(AppendAttachment(imageName, matches));
                source.Value = "cid:" + imageName;
            }
            return attachments;
        }

        /// <summary>
        /// The inline attachment of the first match: "image1.png", its Base64 content (line breaks
        /// removed), "image/png", "inline" and content id "image1". Null when nothing matched.
        /// </summary>
        public HtmlEmbeddedImageParts.HtmlImageAttachment AppendAttachment(string imageName, MatchCollection matches)
        {
            if (matches == null || matches.Count == 0)
            {
                return null;
            }

            Match match = matches[0];
            string extension = match.Groups["extension"].Value.ToLowerInvariant();
            string content = Regex.Replace(match.Groups["content"].Value, @"\s+", string.Empty);
            return new HtmlEmbeddedImageParts.HtmlImageAttachment(imageName + "." + extension, content, "image/" + extension, "inline", imageName);
        }

        /// <summary>
        /// The src attributes of every img element, whatever the case of the names.
        /// </summary>
        public XmlNodeList GetImgSrcAttributes(XmlDocument xmlMessage)
        {
            return xmlMessage.SelectNodes("//*[translate(local-name(), 'IMG', 'img') = 'img']/@*[translate(local-name(), 'SRC', 'src') = 'src']");
        }

        public string GetStringMessageFromXml(XmlDocument xmlMessage)
        {
            return xmlMessage.DocumentElement == null ? string.Empty : xmlMessage.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Well-formed HTML with one root element is read as it is; anything else (several elements,
        /// text around them) is read inside an html element.
        /// </summary>
        public XmlDocument GetXmlDocumentFromHtmlString(string htmlString)
        {
            var document = new XmlDocument { XmlResolver = null };
            try
            {
                document.LoadXml(htmlString);
            }
            catch (XmlException)
            {
                document.LoadXml("<html>" + htmlString + "</html>");
            }
            return document;
        }

        public HtmlEmbeddedImageParts PartsFromMessage(string htmlString)
        {
            return PartsFromMessage(GetXmlDocumentFromHtmlString(htmlString));
        }

        /// <summary>
        /// The message with its embedded images replaced by content id references, and the images as
        /// attachments (an empty list when there are none).
        /// </summary>
        public HtmlEmbeddedImageParts PartsFromMessage(XmlDocument documentMessage)
        {
            List<HtmlEmbeddedImageParts.HtmlImageAttachment> attachments = AlterXmlAttributesAndCreateAttachments(GetImgSrcAttributes(documentMessage));
            return new HtmlEmbeddedImageParts(GetStringMessageFromXml(documentMessage), attachments);
        }
    }
}
