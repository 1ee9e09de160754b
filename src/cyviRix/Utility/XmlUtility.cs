using System.Linq;
using System.Xml;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.Utility
{
    /// <summary>
    /// Prepares values for the text of XML messages (the XML writer escapes markup characters
    /// itself).
    /// </summary>
    public static class XmlUtility
    {
        /// <summary>
        /// The text without the characters XML 1.0 does not allow (control characters and the
        /// like); null stays null.
        /// </summary>
        public static string Escape(string text)
        {
            return text == null ? null : new string(text.Where(XmlConvert.IsXmlChar).ToArray());
        }

        /// <summary>
        /// The digits of the phone's number, as messages carry telephone numbers; null for no phone
        /// or no number.
        /// </summary>
        public static string Clean(Phone phone)
        {
            return phone?.PhoneNumber == null ? null : new string(phone.PhoneNumber.Where(char.IsDigit).ToArray());
        }
    }
}
