using System.Text;
using System.Xml;

namespace FrameworkBO.Util
{
    /// <summary>
    /// Checks text for characters that XML 1.0 does not allow.
    /// </summary>
    public static class XmlUtilities
    {
        /// <summary>
        /// True when every character is allowed in XML 1.0 (surrogates only as valid pairs).
        /// </summary>
        public static bool IsValidXmlString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            for (int i = 0; i < text.Length; i++)
            {
                int length = ValidCharLength(text, i);
                if (length == 0)
                {
                    return false;
                }
                i += length - 1;
            }
            return true;
        }

        /// <summary>
        /// The text without the characters that XML 1.0 does not allow.
        /// </summary>
        public static string RemoveInvalidXmlChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                int length = ValidCharLength(text, i);
                if (length > 0)
                {
                    result.Append(text, i, length);
                    i += length - 1;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 1 for a valid character at <paramref name="index"/>, 2 for a valid surrogate pair, 0 otherwise.
        /// </summary>
        private static int ValidCharLength(string text, int index)
        {
            char c = text[index];
            if (XmlConvert.IsXmlChar(c))
            {
                return 1;
            }
            if (index + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[index + 1], c))
            {
                return 2;
            }
            return 0;
        }
    }
}
