using System.Collections.Specialized;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Adds the disclosure header and footer to an RTF or PDF attachment that does not carry them yet.
    /// </summary>
    public interface IAttachmentOutputHeadersAndFootersService
    {
        /// <summary>
        /// The document with the header ("Header") and footer ("PrintedBy") of the parameters; other
        /// types come back as they are.
        /// </summary>
        byte[] AddHeadersAndFootersIfMissing(NameValueCollection parameters, byte[] bytes, string fileNameWithExtension);
    }
}
