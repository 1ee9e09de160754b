using System.Net;
using System.Text.RegularExpressions;
using RtfPipe;

namespace cyviRix.Prm.BusinessObject.NonEntityObjects
{
    /// <summary>
    /// Converts comment text between RTF, HTML and plain text.
    /// </summary>
    public static class StringConverts
    {
        private static readonly Regex HiddenContent = new Regex(
            @"<(script|style|head)\b[^>]*>.*?</\1\s*>|<!--.*?-->",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        private static readonly Regex LineBreak = new Regex(
            @"<br\s*/?>|</(p|div|li|tr|h[1-6])\s*>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex Tag = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// The RTF document as HTML (RtfPipe). Null or empty text gives an empty string.
        /// </summary>
        public static string ConvertRtfToHtml(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
            {
                return string.Empty;
            }
            return Rtf.ToHtml(rtf);
        }

        /// <summary>
        /// The text of an HTML fragment: scripts, styles and comments dropped, line breaks and the
        /// ends of paragraphs, blocks, list items, rows and headings turned into CRLF, other tags
        /// removed and entities decoded. Null gives an empty string.
        /// </summary>
        public static string ConvertHtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            string text = HiddenContent.Replace(html, string.Empty);
            text = LineBreak.Replace(text, "\r\n");
            text = Tag.Replace(text, string.Empty);
            return WebUtility.HtmlDecode(text);
        }
    }
}
