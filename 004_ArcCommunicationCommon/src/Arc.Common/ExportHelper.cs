using System.Globalization;

namespace Arc.Common.Util
{
    /// <summary>
    /// Turns measured values into the text written to CSV and Excel exports: invariant culture, and an
    /// empty cell for a missing value.
    /// </summary>
    public static class ExportHelper
    {
        public static string FormatValueString(double? value, string format)
        {
            return value.HasValue ? value.Value.ToString(format, CultureInfo.InvariantCulture) : string.Empty;
        }

        public static string Format2DecimalPlaceString(double? value)
        {
            return FormatValueString(value, "0.00");
        }

        /// <summary>
        /// A value given as text (invariant culture); text that is not a number gives an empty cell.
        /// </summary>
        public static string FormatValueString(string value, string format)
        {
            return FormatValueString(double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : null, format);
        }

        public static string Format2DecimalPlaceString(string value)
        {
            return FormatValueString(value, "0.00");
        }

        /// <summary>
        /// A measured value is a float, often widened to a double on its way here; it is written as the
        /// float gives it ("14.4", not "14.399999618530273").
        /// </summary>
        public static string ConvertFloatToString(this double? value)
        {
            return value.HasValue ? ((float)value.Value).ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// A status word as 8 hex digits; an empty cell when there is none.
        /// </summary>
        public static string ToHex8(uint? value)
        {
            return value.HasValue ? value.Value.ToString("X8", CultureInfo.InvariantCulture) : string.Empty;
        }
    }
}
