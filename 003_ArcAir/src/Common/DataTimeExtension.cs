using System;
using System.Globalization;

namespace ArcAir.Common
{
    /// <summary>
    /// Date/time text in the UI culture of the program, read back by ToDateTime.
    /// </summary>
    public static class DataTimeExtension
    {
        public static string ToUiCultureString(this DateTime dateTime)
        {
            return dateTime.ToString(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Event times as stored in the database: one fixed (invariant) form, compared as text.
        /// </summary>
        public static string ToCultureString(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateTime(this string text)
        {
            return DateTime.Parse(text, CultureInfo.CurrentUICulture);
        }
    }
}
