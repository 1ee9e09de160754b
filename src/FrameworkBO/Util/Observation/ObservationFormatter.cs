using System;
using System.Globalization;
using cyviRix.Prm.BusinessObject;

namespace FrameworkBO.Util.Observation
{
    /// <summary>
    /// Writes an observation value (a result or a vital sign) as the text a printed document shows.
    /// </summary>
    public static class ObservationFormatter
    {
        /// <summary>
        /// The value as stored when metric is set; otherwise a metric weight (kg), length (cm) or
        /// temperature (C) is converted to lb, in or F with one decimal: "70" kg gives "154.3 lb".
        /// withUnits adds the units, withFlag the abnormal flag in upper case ("12.1 K/uL H").
        /// A value without text gives "".
        /// </summary>
        public static string FormatValue(ObservationValue value, bool metric, bool withUnits, bool withFlag)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ObservationValue))
            {
                return string.Empty;
            }
            string text = value.ObservationValue.Trim();
            string units = (value.MeasurementUnits ?? string.Empty).Trim();
            decimal number;
            if (!metric && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            {
                switch (units.ToLowerInvariant())
                {
                    case "kg":
                        text = Round(number * 2.20462m);
                        units = "lb";
                        break;
                    case "cm":
                        text = Round(number / 2.54m);
                        units = "in";
                        break;
                    case "c":
                    case "°c":
                        text = Round(number * 9 / 5 + 32);
                        units = "F";
                        break;
                }
            }
            if (withUnits && units.Length > 0)
            {
                text += " " + units;
            }
            if (withFlag && !string.IsNullOrWhiteSpace(value.AbnormalFlagCode))
            {
                text += " " + value.AbnormalFlagCode.Trim().ToUpperInvariant();
            }
            return text;
        }

        private static string Round(decimal number)
        {
            return Math.Round(number, 1, MidpointRounding.AwayFromZero).ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
