using System;
using cyviRix.Prm.BusinessObject.NonEntityObjects;

namespace cyviRix.Framework.RTF
{
    /// <summary>
    /// Plain text from RTF.
    /// </summary>
    public static class RtfExtensions
    {
        /// <summary>
        /// The text of an RTF document, with "\n" between lines (as a rich text box gives it) and
        /// no trailing line breaks or blanks. Text that is not RTF is returned as it is; null
        /// gives an empty string.
        /// </summary>
        public static string Rtf2Text(this string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
            {
                return string.Empty;
            }
            if (!rtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                return rtf;
            }
            string text = StringConverts.ConvertHtmlToText(StringConverts.ConvertRtfToHtml(rtf));
            return text.Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd();
        }
    }
}
