using System;
using System.Globalization;
using System.Xml;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Works out the date range that a timespan description stands for. The description is an
    /// element whose attributes give either bound as a date:
    /// <code>&lt;Timespan StartDate="2024-01-01" EndDate="2024-02-01" /&gt;</code>
    /// or as a number of units from today (Unit = Day, Week, Month or Year; 0 is today, -1 the unit
    /// before):
    /// <code>&lt;Timespan Unit="Day" StartOffset="-7" EndOffset="1" /&gt;</code>
    /// A bound that is not given is null, which leaves that side of the range open.
    /// </summary>
    public class TimespanCalculator
    {
        public TimespanCalculator(XmlDocument timespan)
        {
            XmlElement element = timespan?.DocumentElement;
            if (element == null)
            {
                return;
            }

            string unit = element.GetAttribute("Unit");
            StartDate = ReadDate(element, "StartDate") ?? ReadOffset(element, "StartOffset", unit);
            EndDate = ReadDate(element, "EndDate") ?? ReadOffset(element, "EndOffset", unit);
        }

        public DateTime? StartDate { get; }

        public DateTime? EndDate { get; }

        private static DateTime? ReadDate(XmlElement element, string name)
        {
            DateTime date;
            string text = element.GetAttribute(name);
            if (text.Length > 0 && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return null;
        }

        private static DateTime? ReadOffset(XmlElement element, string name, string unit)
        {
            int offset;
            string text = element.GetAttribute(name);
            if (text.Length == 0 || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out offset))
            {
                return null;
            }

            DateTime today = DateTime.Today;
            switch ((unit ?? string.Empty).ToLowerInvariant())
            {
                case "week":
                    DateTime weekStart = today.AddDays(-(int)today.DayOfWeek);
                    return weekStart.AddDays(7 * offset);
                case "month":
                    return new DateTime(today.Year, today.Month, 1).AddMonths(offset);
                case "year":
                    return new DateTime(today.Year, 1, 1).AddYears(offset);
                default:
                    return today.AddDays(offset);
            }
        }
    }
}
