using cyviRix.FrameworkBO.Services.HtmlTransformation.Models;
using System.Collections.Generic;
using System.Xml;

namespace cyviRix.FrameworkBO.Services.HtmlTransformation.Interfaces
{
    /// <summary>
    /// We have to exclude the extention '*.png', '*.jpg', etc. from the
    /// content within the &lt;img&gt; tags we will parse, since only the 
    /// contents can be base64 encoded, on the RPM side, and the extensions cannot.
    /// 
    /// This way, when we decode it, we may append "extention" once again but only after
    /// we have parsed the content to exclude the extension; and then we add them
    /// on the side of this API with the proper extension, when decoding the EncodedText
    /// 
    /// This service provider allows us to sit inside and provide methods that will strip
    /// out extention names an keep track of the details of the embedded images in a complex
    /// object:
    /// 
    /// HtmlEmbeddedImageParts:
    ///     [[]] string: StrippedHtml; where the embedded images in the original html string
    ///     have been completely removed and replaced by reference names found in:
    ///     
    ///     List&lt;HtmlImageAttachment&gt;:
    ///         [[]] string sys_Name : a relative reference which must replace the details in the StrippedHtml
    ///            to produce the original HtmlString
    ///         [[]] string PreValue : the original base64 content that will end up in the XmlDocumentOfStrippedHtml
    ///              after we perform the embedding methodology with the literal file names replaced on the outside only.
    /// </summary>
    public interface IHtmlEmbeddedImageExtractor
    {
        /// <summary>
        /// Detects the use of '*.png' and other essentially Windows Icon extensions and strips them away from the 
        /// content within the src attribute to produce a proper base-64e format  - also, creates the list of 
        /// imagenames that we know we have to append to the string at the end of the StripHtml process and replace
        /// :
        /// !! WARNING !! MODIFIES OBJECT STATE !! WARNING !!
        /// </summary>
        /// <param name="imageSourceAttributes"></param>
        /// <returns></returns>
        List<HtmlEmbeddedImageParts.HtmlImageAttachment> AlterXmlAttributesAndCreateAttachments(XmlNodeList imageSourceAttributes);
        /// <summary>
        /// Builds one attachment record for the named image from the regex matches found in its
        /// source.
        /// </summary>
        HtmlEmbeddedImageParts.HtmlImageAttachment AppendAttachment(string imageName, System.Text.RegularExpressions.MatchCollection matches);

        /// <summary>
        /// Get just the img_src attributes from the provided xmlMessage sender.
        /// </summary> 
        XmlNodeList GetImgSrcAttributes(XmlDocument xmlMessage);

        /// <summary>
        /// Once we have finished scrubbing the xml, we can retrieve the resulting:
        /// </summary> 
        string GetStringMessageFromXml(XmlDocument xmlMessage);

        /// <summary>
        /// Given an html string - return an html document - NOT to be confused with
        /// the internal xml file extension, but rather a ".htm" or "html_document" object
        /// </summary> 
        XmlDocument GetXmlDocumentFromHtmlString(string htmlString);

        /// <summary>
        /// Convenience method to wrap a html string into an xmlDocument first and then proceed to call
        /// the PartsFromMessage(XmlDocument documentMessage) method.
        /// </summary> 
        HtmlEmbeddedImageParts PartsFromMessage(string htmlString);
    }
}
