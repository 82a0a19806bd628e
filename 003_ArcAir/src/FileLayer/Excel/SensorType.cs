namespace ArcAir.FileLayer.Excel
{
    /// <summary>
    /// The sensor types stored as text in ExperimentStartExtraData.SensorType.
    /// </summary>
    public static class SensorType
    {
        public const string WeldetixSensor = "WeldetixSensor";
        public const string WeldetixSensorEnhanced = "WeldetixSensorEnhanced";
    }
}
