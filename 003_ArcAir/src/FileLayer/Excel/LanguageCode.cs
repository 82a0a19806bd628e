/*
 * Holds only compile-time string constants, listed alphabetically rather than grouped by use:
 * sheet labels, stored event names, Excel number formats, composite format strings and
 * SpreadsheetML attribute names. Because every member is const, its value is copied into each
 * assembly that uses it when that assembly is compiled, so a changed value only takes effect there
 * after a rebuild. Many header labels are open fragments ending in an opening parenthesis. They
 * are completed by a unit and the closing text in ExperimentDataChannelInParentheses.
 */
namespace ArcAir.FileLayer.Excel
{
    /// <summary>
    /// Texts and codes of the Excel export: sheet labels, the event names as stored, number formats and
    /// the SpreadsheetML attribute names. MessageSuccess equals ExportMessages.ExportFinished (CreateExcel's success).
    /// </summary>
    public static class LanguageCode
    {
        public const string AbortExperimentSamplePumpEvent = "AbortExperimentSamplePump";
        public const string ApplicationName = "ArcAir";
        public const string AttributeValueStyle1 = "0";
        public const string AttributeValueStyle2 = "2";
        public const string AttributeValueStyle3 = "0";
        public const string BlankText = "-";
        public const string ConditionEvent = "Condition";
        /// <summary>
        /// Excel reads this as a number format, where mm right after yyyy- means month and mm after
        /// hh: means minutes. DateTime.ToString would read the same text differently: both mm as
        /// minutes and hh as a 12-hour hour.
        /// </summary>
        public const string DateFormat = "yyyy-mm-dd hh:mm:ss";
        public const string EmptyText = "";
        /// <summary>
        /// Two-slot composite format, with the value in {0} and its type in {1}. For example, 3.25
        /// and Double give "Cell value 3.25 of type Double could not be written".
        /// </summary>
        public const string ErrorMessageReadCellValue = "Cell value {0} of type {1} could not be written";
        public const string ExcelApplicationName = "Application";
        public const string ExcelConnectionType = "Connection type";
        /// <summary>
        /// Joins two texts with a colon and a space, so Condition and 1 give "Condition: 1".
        /// </summary>
        public const string ExcelEventNames = "{0}: {1}";
        /// <summary>
        /// Puts a Celsius reading in parentheses after the first text, so Note_Temperature and 36.8
        /// give "Note_Temperature (36.8 °C)".
        /// </summary>
        public const string ExcelEventNames1 = "{0} ({1} °C)";
        public const string ExcelExperimentStart = "Experiment start";
        public const string ExcelExportDate = "Export date";
        public const string ExcelFirmwareVersion = "Firmware version";
        public const string ExcelHeaderDataReflection = "Reflection (";
        public const string ExcelHeaderDataTransmission = "Transmission (";
        public const string ExcelSoftwareVersion = "Software version";
        public const string ExcelUserMode = "User mode";
        public const string ExperimentBeginEvent = "ExperimentBegin";
        /// <summary>
        /// Closes every header fragment in this class that ends in an opening parenthesis; without
        /// it the unit would stay unclosed.
        /// </summary>
        public const string ExperimentDataChannelInParentheses = ")";
        public const string ExperimentDataChannelValues = " channel values (";
        public const string ExperimentDataElectricalParameters = "Electrical parameters (";
        /// <summary>
        /// Joined as "ATR CC1 (" + "mV" + ")", this becomes "ATR CC1 (mV)", which is the header
        /// text the export test expects on the glucose sheet.
        /// </summary>
        public const string ExperimentDataGlucoseATRCC1 = "ATR CC1 (";
        public const string ExperimentDataGlucoseATRCC2 = "ATR CC2 (";
        public const string ExperimentDataGlucoseATRCC3 = "ATR CC3 (";
        public const string ExperimentDataGlucoseATRCC4 = "ATR CC4 (";
        public const string ExperimentDataGlucoseCalibrationErrors = "Calibration errors";
        public const string ExperimentDataGlucoseCalibrationWarnings = "Calibration warnings";
        public const string ExperimentDataGlucoseHardwareErrors = "Hardware errors";
        public const string ExperimentDataGlucoseHardwareWarnings = "Hardware warnings";
        public const string ExperimentDataGlucoseInterfaceErrors = "Interface errors";
        public const string ExperimentDataGlucoseInterfaceWarnings = "Interface warnings";
        public const string ExperimentDataGlucoseMeasurementErrors = "Measurement errors";
        public const string ExperimentDataGlucoseMeasurementWarnings = "Measurement warnings";
        public const string ExperimentDataGlucoseREFCC1 = "REF CC1 (";
        public const string ExperimentDataGlucoseREFCC2 = "REF CC2 (";
        public const string ExperimentDataGlucoseREFCC3 = "REF CC3 (";
        public const string ExperimentDataGlucoseREFCC4 = "REF CC4 (";
        public const string ExperimentDataGlucoseS1 = "S1";
        public const string ExperimentDataGlucoseS2 = "S2";
        public const string ExperimentDataGlucoseS3 = "S3";
        public const string ExperimentDataGlucoseS4 = "S4";
        public const string ExperimentDataLactate = "Lactate (";
        public const string ExperimentDataTemperature = "Temperature (";
        public const string ExperimentDataTimePassed = "Time passed";
        public const string ExperimentDataTimeRemaining = "Time remaining";
        public const string ExperimentDataTimestamp = "Timestamp";
        public const string ExperimentDataWeldetixChannel12 = "Permittivity (";
        public const string ExperimentDataWeldetixChannel2 = "Conductivity (";
        /// <summary>
        /// The event-name values keep their stored spelling, with no spaces and with the underscore
        /// in Note_Temperature. The export test saves events under exactly Condition, Revision and
        /// Note_Temperature.
        /// </summary>
        public const string ExperimentEndEvent = "ExperimentEnd";
        public const string ExperimentEndTemperatureEvent = "ExperimentEndTemperature";
        public const string ExperimentEndTooHotErrorEvent = "ExperimentEndTooHotError";
        public const string ExperimentOverview = "Experiment overview";
        public const string ExperimentOverviewComment = "Comment";
        public const string ExperimentOverviewMeasuringPointSensor = "Measuring point";
        public const string ExperimentOverviewSamplingTime = "Sampling time";
        public const string ExperimentOverviewSensorCellFactor = "Cell factor";
        public const string ExperimentOverviewSensorCellMode = "Cell type mode";
        public const string ExperimentOverviewSensorCorrelationChecksum = "Correlation checksum";
        public const string ExperimentOverviewSensorCorrelationDate = "Correlation date";
        public const string ExperimentOverviewSensorCorrelationModel = "Correlation model";
        public const string ExperimentOverviewSensorFcValue = "Fc";
        public const string ExperimentOverviewSensorFhighValue = "F high";
        public const string ExperimentOverviewSensorFilterSetting = "Filter setting";
        public const string ExperimentOverviewSensorOffset = "Offset";
        public const string ExperimentOverviewSensorSerialNumber = "Serial number";
        public const string ExperimentOverviewTemperatureSensor = "Temperature sensor";
        public const string ExperimentalEvents = "Experimental events";
        public const string ExperimentalEventsPerformed = "Events performed";
        /// <summary>
        /// Column header the export test looks for on the glucose sheet, in the same row as the ATR
        /// and REF headers.
        /// </summary>
        public const string ExportMeasurementDataEvent = "Event";
        public const string MessageErrorAccessFile = "MessageErrorAccessFile";
        public const string MessageSuccess = "ExportFinished";
        public const string MessageUnauthorizedAccess = "MessageUnauthorizedAccess";
        public const string MsgWorkBookIsNull = "MsgWorkBookIsNull";
        public const string NameLabel = "Name";
        public const string NoteTemperatureEvent = "Note_Temperature";
        /// <summary>
        /// Excel percent format: the cell keeps the fraction and shows it times 100 with two
        /// decimals, so 0.8 displays as 80.00%.
        /// </summary>
        public const string PercentFormat = "0.00%";
        public const string RevisionEvent = "Revision";
        public const string Samples15Min = "Samples 15 min";
        public const string Samples1Hour = "Samples 1 h";
        public const string Samples30Min = "Samples 30 min";
        public const string Samples5Min = "Samples 5 min";
        /// <summary>
        /// One-slot format for the sampling time in seconds, so 5 becomes "5 s".
        /// </summary>
        public const string SamplingTimeFormat = "{0} s";
        public const string SensorDataNotes = "Notes";
        public const string SensorDataSensorStatus = "Sensor status";
        public const string SensorDataViewNA = "";
        /// <summary>
        /// Dates and numbers share the SpreadsheetML cell type n, because a worksheet stores a date
        /// as a serial number and only its style makes it show as a date.
        /// </summary>
        public const string SpreadsheetCellValueDateLb = "n";
        public const string SpreadsheetCellValueNumberLb = "n";
        /// <summary>
        /// SpreadsheetML attribute names: r is a row or cell reference, s is a style index into the
        /// stylesheet's cell formats, and t is the cell's data type.
        /// </summary>
        public const string SpreadsheetRowLb = "r";
        public const string SpreadsheetStyleIdLb = "s";
        public const string SpreadsheetTypeLb = "t";
        public const string TooLowTemperatureError = "TooLowTemperatureError";
        /// <summary>
        /// Joins a value and its unit with a space, so 0.85 and MHz give "0.85 MHz", the text the
        /// export test expects in the Fc row.
        /// </summary>
        public const string ValueWithUnitFormat = "{0} {1}";
    }
}
