namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// Sensor types as the device library names them in SensorScanData.SensorType.
    /// </summary>
    public static class SensorType
    {
        public const string EASYLINE = "EASYLINE";
    }

    /// <summary>
    /// The device library's measurement type code.
    /// </summary>
    public enum MeasType
    {
    }

    /// <summary>
    /// Identity of a sensor as read from the sensor itself.
    /// </summary>
    public class ProductionData
    {
        public string RawReferenceNumber { get; set; }

        public string RawSerialNumber { get; set; }
    }
}
