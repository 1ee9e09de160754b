using System;
using System.Text;

namespace FrameworkBO.Util
{
    /// <summary>
    /// Base64 encoding of text.
    /// </summary>
    public static class Base64Tools
    {
        /// <summary>
        /// The UTF-8 bytes of the text as Base64. Null gives null.
        /// </summary>
        public static string Base64Encode(string text)
        {
            if (text == null)
            {
                return null;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
