using System;
using System.Linq;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringLib
    {
        /// <summary>
        /// True when <paramref name="value"/> starts with <paramref name="prefix"/> (ordinal, case
        /// sensitive). A null value never does.
        /// </summary>
        public static bool BeginsWith(string prefix, string value)
        {
            return value != null && prefix != null && value.StartsWith(prefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// The text without any of the characters that occur in <paramref name="characters"/>
        /// ("a-b c".RemoveCharacters("- ") gives "abc"). Null text gives null.
        /// </summary>
        public static string RemoveCharacters(this string text, string characters)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(characters))
            {
                return text;
            }
            return new string(text.Where(c => characters.IndexOf(c) < 0).ToArray());
        }
    }
}
