namespace ArcAir
{
    /// <summary>
    /// Names the Excel export reads: the tables and columns are those of Schema.sql (the export reads
    /// the rows ExperimentQuery writes, some through the views the schema defines for it).
    /// </summary>
    public static class AppConstants
    {
        public static class DatabaseLayer
        {
            public static class Constants
            {
                public static class Tables
                {
                    public const string Id = "Id";
                    public const string ExperimentId = "ExperimentId";
                    public const string Sensor_Guid = "Guid";
                    public const string Sensor_MeasuringPoint = "MeasuringPoint";
                    public const string Sensor_ConnectionType = "ConnectionType";
                    public const string Sensor_CorrelationModel = "CorrelationModel";
                    public const string Sensor_CorrelationChecksumValue = "ChecksumValue";
                    public const string Sensor_CreationDateOfCorrelationModel = "CreationDateOfCorrelationModel";

                    public const string ExperimentSensorData = "ExperimentData";
                    public const string ExperimentSensorData_Timestamp = "Timestamp";
                    public const string ExperimentSensorData_Pmc1Name = "Pmc1Name";
                    public const string ExperimentSensorData_Pmc1Value = "Pmc1Value";
                    public const string ExperimentSensorData_Pmc1Unit = "Pmc1Unit";
                    public const string ExperimentSensorData_SensorStatus = "SensorStatus";
                    public const string ExperimentSensorData_TemperatureValue = "TemperatureValue";
                    public const string ExperimentSensorData_TemperatureValueUnit = "TemperatureUnit";
                    public const string ExperimentSensorData_Note = "Note";
                    public const string ExperimentSensorData_CondValue = "CondValue";
                    public const string ExperimentSensorData_CondUnit = "CondUnit";
                    public const string ExperimentSensorData_CondComment = "CondComment";
                    public const string ExperimentSensorData_NoteTemperature = "Note_Temperature";

                    public const string WeldetixFScanValue = "WeldetixFScanValue";
                    public const string ExperimentWeldetixFScanValue_ExperimentSensorDataId = "SENSOR_NO";
                    public const string ExperimentWeldetixFScanValue_FrequencyValue = "FREQUENCY";
                    public const string ExperimentWeldetixFScanValue_FrequencyUnit = "FREQUENCY_UNIT";
                    public const string ExperimentWeldetixFScanValue_PermittivityValue = "PERMITTIVITY";
                    public const string WeldetixData_Cond = "CONDUCTIVITY";

                    public const string WeldetixMeasurementChannel = "WeldetixMeasurementChannel";
                    public const string ExperimentWeldetixMeasurementChannel_ExperimentSensorDataId = "SENSOR_NO";
                    public const string ExperimentWeldetixMeasurementChannel_ChannelNumber = "CHANNEL_NO";
                    public const string ExperimentWeldetixMeasurementChannel_Name = "NAME";
                    public const string ExperimentWeldetixMeasurementChannel_Value = "VALUE";
                    public const string ExperimentWeldetixMeasurementChannel_Unit = "UNIT";

                    public const string DencyteeData = "DencyteeData";
                    public const string ExperimentDencyteeData_ExperimentSensorDataId = "ExperimentEnumeration";
                    public const string ExperimentDencyteeData_TransmissionValue = "TransmissionValue";
                    public const string ExperimentDencyteeData_TransmissionUnit = "TransmissionUnit";
                    public const string ExperimentDencyteeData_ReflectionValue = "ReflectionValue";
                    public const string ExperimentDencyteeData_ReflectionUnit = "ReflectionUnit";

                    public const string ExperimentGlucoseData = "GlucoseData";
                    public const string ExperimentGlucoseData_ExperimentSensorDataId = "ExperimentEnumeration";
                    public const string ExperimentGlucoseData_S1Value = "S1Value";
                    public const string ExperimentGlucoseData_S2Value = "S2Value";
                    public const string ExperimentGlucoseData_S3Value = "S3Value";
                    public const string ExperimentGlucoseData_S4Value = "S4Value";
                    public const string ExperimentGlucoseData_ATR1Value = "ATR1Value";
                    public const string ExperimentGlucoseData_ATR2Value = "ATR2Value";
                    public const string ExperimentGlucoseData_ATR3Value = "ATR3Value";
                    public const string ExperimentGlucoseData_ATR4Value = "ATR4Value";
                    public const string ExperimentGlucoseData_ATRUnit = "ATRUnit";
                    public const string ExperimentGlucoseData_REF1Value = "REF1Value";
                    public const string ExperimentGlucoseData_REF2Value = "REF2Value";
                    public const string ExperimentGlucoseData_REF3Value = "REF3Value";
                    public const string ExperimentGlucoseData_REF4Value = "REF4Value";
                    public const string ExperimentGlucoseData_REFUnit = "REFUnit";
                    public const string ExperimentGlucoseData_Lactate = "Lactate";
                    public const string ExperimentGlucoseData_LactateUnit = "LactateUnit";
                    public const string ExperimentGlucoseData_MeasurementWarnings = "MeasurementWarnings";
                    public const string ExperimentGlucoseData_CalibrationWarnings = "CalibrationWarnings";
                    public const string ExperimentGlucoseData_InterfaceWarnings = "InterfaceWarnings";
                    public const string ExperimentGlucoseData_HardwareWarnings = "HardwareWarnings";
                    public const string ExperimentGlucoseData_MeasurementErrors = "MeasurementErrors";
                    public const string ExperimentGlucoseData_CalibrationErrors = "CalibrationErrors";
                    public const string ExperimentGlucoseData_InterfaceErrors = "InterfaceErrors";
                    public const string ExperimentGlucoseData_HardwareErrors = "HardwareErrors";

                    public const string ExperimentStartExtraData = "ExperimentStartExtraData";
                    public const string ExperimentStartExtra_SerialNumber = "SerialNumber";
                    public const string ExperimentStartExtra_Offset = "Offset";
                    public const string ExperimentStartExtra_MovingAverage = "MovingAverage";
                    public const string ExperimentStartExtra_FirmwareVersion = "FirmwareVersion";
                    public const string ExperimentStartExtra_FcValue = "FcValue";
                    public const string ExperimentStartExtra_FcUnit = "FcUnit";
                    public const string ExperimentStartExtra_FHighValue = "FHighValue";
                    public const string ExperimentStartExtra_FHighUnit = "FHighUnit";
                    public const string ExperimentStartExtra_CellTypeMode = "CellTypeMode";
                    public const string ExperimentStartExtra_CellFactor = "CellFactor";
                    public const string StartExtraSensorData = "ExperimentStartExtraData";
                    public const string StartExtraSensorData_SensorType = "SensorType";
                    public const string StartExtraSensorData_IsAdvanced = "IsWeldetixAdvanced";

                    public const string ExperimentEvents = "ExperimentEvents";
                    public const string Event_EventName = "EventName";
                    public const string Event_EventTime = "EventTime";
                    public const string Event_EventValue = "EventValue";
                }
            }
        }

        public static class GalleTix
        {
            public static class Constants
            {
                public static class SensorTypes
                {
                    public const string Weldetix = "Weldetix";
                    public const string Dencytee = "Dencytee";
                    public const string Glucose = "Glucose";
                }
            }
        }

        public static class FileLayer
        {
            public static class Constants
            {
                public static class ExportMessages
                {
                    public const string ExportFinished = "ExportFinished";
                    public const string ExportError = "ExportError";
                    public const string ExportTooLongPath = "ExportTooLongPath";
                }
            }
        }

        public static class Constants
        {
            public static class Misc
            {
                public const string TimestampFilenameFormat = "yyyyMMdd_HHmmss";
                public const string ExportFilenameFormat = "{0}_{1}.xlsx";
            }
        }
    }
}
