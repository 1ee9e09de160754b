/*
 * Formats an address stored in the AddressBase columns into display text. GetLines builds the
 * parts, and FullAddress, FullAddressSingleLine and AddressString differ only in the separator
 * that joins them, so changing the parts changes all three. Country is not part of the lines.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class Address : AddressBase
    {
        public Address(DataRow row, ObjectContext context) : base(row, context) { }
        public string Country { get => Get<string>(); set => Set(value); }

        /// <summary>Street lines, then "City, State Zip", one per line.</summary>
        public string FullAddress => string.Join("\r\n", GetLines());

        /// <summary>The same parts as FullAddress, on one line separated by ", ".</summary>
        public string FullAddressSingleLine => string.Join(", ", GetLines());

        public string AddressString => FullAddressSingleLine;

        /// <summary>
        /// Skips blank parts and trims the parts it keeps. City and state are joined with ", ",
        /// then the zip follows after a space. Example: Address1 " A1 ", Address2 empty, City "C",
        /// State "S" and Zip "Z" give "A1" and "C, S Z". With every part blank the list is empty,
        /// so both full forms are empty strings.
        /// </summary>
        private List<string> GetLines()
        {
            List<string> lines = new List<string>();
            if (!string.IsNullOrWhiteSpace(Address1))
                lines.Add(Address1.Trim());
            if (!string.IsNullOrWhiteSpace(Address2))
                lines.Add(Address2.Trim());
            string cityState = string.Join(", ", new[] { City, State }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
            string last = string.Join(" ", new[] { cityState, Zip }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
            if (last.Length > 0)
                lines.Add(last);
            return lines;
        }
    }

    public class AddressFactory : ObjectFactory<Address>
    {
        public AddressFactory(ObjectContext context) : base(context) { }
    }
}
