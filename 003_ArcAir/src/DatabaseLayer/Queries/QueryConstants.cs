namespace ArcAir.DatabaseLayer.Queries
{
    /// <summary>
    /// Base of the query classes; the queries keep their connection themselves.
    /// </summary>
    public class BaseQuery
    {
    }

    /// <summary>
    /// SQL of ExperimentQuery that the code names (tables of Schema.sql).
    /// </summary>
    public static class ExperimentQueryConsts
    {
        public const string ExistsByGuid = "SELECT count(*) FROM Experiment WHERE Id = @guid";

        public const string GetExperimentStartExtraData = "SELECT * FROM ExperimentStartExtraData WHERE ExperimentId = @key AND Guid = @weldetixWaveStatus";

        public const string SaveWeldetixWave = "UPDATE SensorPosition SET IsVCDSUWave = @IsVCDSUWave WHERE ExperimentId = @experimentId AND Guid = @guid";

        /// <summary>
        /// Touchscreen and purge data of another product; the schema has no table for it, so the statement fails.
        /// </summary>
        public const string SaveExistedExperiment = "UPDATE ExistedExperiment SET TouchscreenDataSensor4 = @touchscreenDataSensor4, " +
            "TouchscreenDataSensor6 = @touchscreenDataSensor6, PurgeTime = @purgeTime WHERE ExperimentId = @detectionExperimentId AND Guid = @guid";
    }

    /// <summary>
    /// The sensors of an experiment ("device"): its sensor positions joined with the sensor registry.
    /// </summary>
    public static class SensorQueryConsts
    {
        public const string SensorsByDeviceId = "SELECT s.Guid, s.SensorId, s.MeasuringPoint, s.Pmc1Name, s.Pmc1Value, " +
            "s.Pmc1Min, s.Pmc1Max, s.Pmc1Unit, IFNULL(s.PmcStatus, 0) AS PmcStatus, s.Pmc6Value, s.Pmc6Min, s.Pmc6Max, s.Pmc6Unit, " +
            "s.CondMin, s.CondMax, s.CondUnit, s.Pmc1ExperimentMin, s.Pmc1ExperimentMax, s.Pmc6ExperimentMin, s.Pmc6ExperimentMax, p.IsVCDSUWave, " +
            "NULL AS Pmc1MinValueY, NULL AS Pmc1MaxValueY, NULL AS Pmc6MinValueY, NULL AS Pmc6MaxValueY, NULL AS Pmc1ScaleStartY, " +
            "NULL AS Pmc1ScaleEndY, NULL AS Pmc6ScaleStartY, NULL AS Pmc6ScaleEndY, NULL AS CondMinValueY, NULL AS CondMaxValueY, " +
            "NULL AS CondScaleStartY, NULL AS CondScaleEndY " +
            "FROM SensorPosition p JOIN Sensor s ON s.Guid = p.Guid WHERE p.ExperimentId = @deviceId ORDER BY p.Position";

        public const string GetSensorPositionsByDevice = "SELECT Position AS IsOnPredektion, Guid FROM SensorPosition WHERE ExperimentId = @deviceId ORDER BY Position";
    }
}

namespace ArcAir.DatabaseLayer.Queries.Parameters
{
    /// <summary>
    /// Table and column names of the Experiment table.
    /// </summary>
    public static class Experiments
    {
        public const string TABLE_NAME = "Experiment";
        public const string GUID = "Id";
        public const string NAME = "Name";
        public const string AUTOMATION_PROTOCOL = "AutomationProtocol";
        public const string BATCH_NAME = "BatchName";
        public const string SAMPLING_TIME = "SamplingTime";
        public const string TEMPERATURE_SENSOR = "TemperatureSensor";
        public const string START_DATETIME = "StartDate";
        public const string AUTOMATIC_Y_SCALE = "AutoScale";
        public const string ACTIVE = "Active";
        public const string SAVE_DATA_PATH = "ExportPath";
        public const string DATA_LOGIN = "DataLogin";
        public const string COMMENTARY = "Comment";
        public const string SORT_ORDER = "SortOrder";
    }

    /// <summary>
    /// Parameter names of the Experiment statements (used with and without "@").
    /// </summary>
    public static class ExperimentsParams
    {
        public const string AUTOMATION_PROTOCOL = "AutomationProtocol";
        public const string GUID = "Guid";
        public const string ACTIVE = "Active";
    }

    /// <summary>
    /// Per-sensor measurement table of another product (PmcSensorsData); the schema does not hold it.
    /// </summary>
    public static class PmcSensorsData
    {
        public const string TABLE_NAME = "PmcSensorsData";
        public const string COND_VALUE_SENSOR = "CondValue";
        public const string PM1_VALUE_SENSOR = "Pmc1Value";
        public const string PM2_VALUE_SENSOR = "Pmc2Value";
        public const string TEMPERATURE_SENSOR = "TemperatureValue";
        public const string SENSOR_STATUS = "SensorStatus";
    }

    /// <summary>
    /// Parameter names of the per-sensor measurement statements.
    /// </summary>
    public static class PmcSensorsDataParams
    {
        public const string PM1_VALUE_SENSOR = "@Pmc1Value";
        public const string PM1_UNIT_SENSOR = "@Pmc1Unit";
        public const string SENSOR_STATUS = "@SensorStatus";
        public const string TEMPERATURE_SENSOR = "@TemperatureValue";
        public const string TEMPERATURE_UNIT_SENSOR = "@TemperatureUnit";
        public const string NOTE_SENSOR = "@Note";
        public const string COND_VALUE_SENSOR = "@CondValue";
        public const string COND_UNIT_SENSOR = "@CondUnit";
        public const string GUID = "@Guid";
        public const string COND_COMMENT_SENSOR = "@CondComment";
        public const string NOTE_TEMPERATURE = "@NoteTemperature";
    }
}
