using System.Globalization;
using System.Text.RegularExpressions;

namespace cyviRix.Framework.Xml
{
    /// <summary>
    /// Text helpers for XML.
    /// </summary>
    public static class XmlLib
    {
        private static readonly Regex EntityPattern = new Regex(
            "&(?:(lt|gt|quot|apos|amp)|#([0-9]+)|#[xX]([0-9a-fA-F]+));", RegexOptions.Compiled);

        /// <summary>
        /// Turns XML-escaped text back into plain text: the five named entities and numeric
        /// character references are replaced in one pass, so "&amp;amp;lt;" becomes "&amp;lt;".
        /// Null and empty text are returned as they are.
        /// </summary>
        public static string Unescape(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('&') < 0)
            {
                return text;
            }

            return EntityPattern.Replace(text, match =>
            {
                if (match.Groups[1].Success)
                {
                    switch (match.Groups[1].Value)
                    {
                        case "lt":
                            return "<";
                        case "gt":
                            return ">";
                        case "quot":
                            return "\"";
                        case "apos":
                            return "'";
                        default:
                            return "&";
                    }
                }

                int codePoint;
                bool parsed = match.Groups[2].Success
                    ? int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out codePoint)
                    : int.TryParse(match.Groups[3].Value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out codePoint);
                if (!parsed || codePoint < 0 || codePoint > 0x10FFFF || (codePoint >= 0xD800 && codePoint <= 0xDFFF))
                {
                    return match.Value;
                }
                return char.ConvertFromUtf32(codePoint);
            });
        }
    }
}
