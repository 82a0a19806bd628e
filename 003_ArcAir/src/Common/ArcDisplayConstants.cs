/*
 * Five view names shared as text with the web page; a value changed here alone would no longer
 * match what the page sends, so both sides must change together.
 */
namespace ArcAir.Common
{
    /// <summary>
    /// View types the web page passes to FileSystemController.GetFilePathBy.
    /// </summary>
    public static class ArcDisplayConstants
    {
        public const string ViewTypeSettings = "settings";

        public const string ViewTypeSensorCapture = "sensorCapture";

        public const string ViewTypeMultiValueSensorCapture = "multiValueSensorCapture";

        public const string ViewTypeWirelessConverter = "wirelessConverter";

        public const string ViewTypeWirelessAdapter = "wirelessAdapter";
    }
}
