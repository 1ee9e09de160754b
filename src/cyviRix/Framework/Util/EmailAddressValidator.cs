using System.Text.RegularExpressions;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Checks the syntax of an e-mail address.
    /// </summary>
    public class EmailAddressValidator
    {
        private static readonly Regex AddressPattern = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*" +
            @"@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$",
            RegexOptions.Compiled);

        /// <summary>
        /// True for one address of the form local@domain.tld; false for null, empty text or
        /// anything else.
        /// </summary>
        public bool IsValid(string emailAddress)
        {
            return !string.IsNullOrEmpty(emailAddress) && AddressPattern.IsMatch(emailAddress);
        }
    }
}
