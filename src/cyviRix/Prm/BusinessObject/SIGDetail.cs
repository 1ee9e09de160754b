using System;
using System.Data;
using System.Text.RegularExpressions;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// One instruction line of a medication SIG.
    /// </summary>
    public partial class SIGDetail : EntityObject
    {
        public SIGDetail(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid SIGDetailUid { get => Get<Guid>(); set => Set(value); }
        public Guid MedicationSIGUid { get => Get<Guid>(); set => Set(value); }
        public string Frequency { get => Get<string>(); set => Set(value); }
        public string Quantity { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Days supply.
        /// </summary>
        public int Duration { get => Get<int>(); set => Set(value); }
        public int? DurationNull { get => Get<int?>("Duration"); set => Set(value, "Duration"); }

        public MedicationSIG MedicationSIG => GetRelated<MedicationSIG>("MedicationSIGUid");

        /// <summary>
        /// Collapses each run of whitespace to one space and trims the ends. Null stays null.
        /// </summary>
        public static string CompactWhitespaces(string text)
        {
            if (text == null)
            {
                return null;
            }
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Drops leading zeros of the whole part and trailing zeros of the fraction, as Surescripts
        /// quantities are written: "010.500" gives "10.5", "5.00" gives "5", ".50" gives "0.5".
        /// </summary>
        public static string SurescriptsNumericTrim(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return number;
            }

            string value = number.Trim();
            string whole = value;
            string fraction = string.Empty;
            int point = value.IndexOf('.');
            if (point >= 0)
            {
                whole = value.Substring(0, point);
                fraction = value.Substring(point + 1).TrimEnd('0');
            }

            whole = whole.TrimStart('0');
            if (whole.Length == 0)
            {
                whole = "0";
            }

            return fraction.Length > 0 ? whole + "." + fraction : whole;
        }
    }

    public class SIGDetailFactory : ObjectFactory<SIGDetail>
    {
        public SIGDetailFactory(ObjectContext context) : base(context) { }
    }
}
