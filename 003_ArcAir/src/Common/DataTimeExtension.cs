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

        public static DateTime ToDateTime(this string text)
        {
            return DateTime.Parse(text, CultureInfo.CurrentUICulture);
        }
    }
}
