namespace ArcAir.Models.WeldetixCalibration
{
    using System.Globalization;

    /// <summary>
    /// Numbers of a Weldetix calibration file: read with either decimal separator, written with a point.
    /// </summary>
    public static class WeldetixCalibrationFileHelper
    {
        public static float FromFloatString(string text)
        {
            return float.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static string ToFloatString(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
