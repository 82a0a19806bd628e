namespace ArcAir.Models.WeldetixCalibration
{
    using Arc.Common.Exceptions;
    using Arc.Common.Util;
    using Newtonsoft.Json;
    using Serilog;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the Weldetix calibration file with sensor data, frequency information and calibration points.
    /// </summary>
    public class WeldetixCalibrationFileData
    {
        #region Logger
        private readonly static Lazy<ILogger> _logger = new Lazy<ILogger>(Log.ForContext<WeldetixCalibrationFileData>, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        #endregion

        private Dictionary<string, string> reverseUnitMapData;

        #region Properties (JSON)
        /// <summary>
        /// Gets or sets the sensor name of the Weldetix sensor
        /// </summary>
        [JsonProperty("_sensorname")]
        public string Sensorname { get; set; }
        /// <summary>
        /// Gets or sets the sensor ID of the Weldetix sensor
        /// </summary>
        [JsonProperty("_sensorId")]
        public string SensorId { get; set; }

        /// <summary>
        /// Gets or sets the probe factor of the sensor 
        /// </summary>
        [JsonProperty("_probeFactor")]
        public float ProbeFactor { get; set; }

        /// <summary>
        /// Gets or sets the count of calibration points 
        /// </summary>
        [JsonProperty("_countOfCalibrationPoints")]
        public int CountOfCalibrationPoints { get; set; }

        /// <summary>
        /// Gets or sets the count of frequencies available 
        /// </summary>
        [JsonProperty("_countOfFrequencies")]
        public int CountOfFreqencies { get; set; }

        /// <summary>
        /// Gets or sets the unit used for Ccal values 
        /// </summary>
        [JsonProperty("_unitCcal")]
        public string UnitCcal { get; set; }

        /// <summary>
        /// Gets or sets the unit used for Gcal values 
        /// </summary>
        [JsonProperty("_unitGcal")]
        public string UnitGcal { get; set; }

        /// <summary>
        /// Gets or sets the list of frequency information 
        /// </summary>
        [JsonProperty("_frequencyInformation")]
        public List<FrequencyInformation> FrequencyInformation { get; set; }

        /// <summary>
        /// Gets or sets the list of calibration points 
        /// </summary>
        [JsonProperty("_calibrationPoints")]
        public List<CalibrationPointData> CalibrationPoints { get; set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WeldetixCalibrationFileData"/> class with source data.
        /// </summary>
        /// <param name="sourceData">The source data array.</param>
        /// <param name="reverseUnitMap">The reverse unit map JSON string.</param>
        public WeldetixCalibrationFileData(string[] sourceData, string reverseUnitMap)
        {
            // Any failure below is logged with the raw input and rethrown. A null source, fewer
            // than 8 lines, or an empty unit map skips all parsing and leaves every property at
            // its default.
            try
            {
                if (sourceData != null &&
                    sourceData.Length >= 8 &&
                    !string.IsNullOrEmpty(reverseUnitMap))
                {
                    // Parse reverse unit map JSON
                    this.reverseUnitMapData = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(reverseUnitMap);

                    #region Parse Sensorname and SensorId
                    // Text after the first colon is the designation, and its last space-separated
                    // token is the sensor ID. For example, "Sensor: Foo Bar 1234" gives ID "1234"
                    // and name "Foo Bar". Replace removes every occurrence of the ID, so an ID
                    // that also appears inside the name shortens the name too.
                    string[] sensorDesignation = sourceData[0]
                        .TrimEnd()
                        .Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    // Without a colon the name and ID stay null and parsing continues.
                    if (sensorDesignation.Length > 1)
                    {
                        var sensorInfo = sensorDesignation[1].Trim();
                        var splittedInfo = sensorInfo.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // Last element is always sensor ID
                        this.SensorId = splittedInfo[splittedInfo.Length - 1];
                        // Rest is sensor name.
                        this.Sensorname = sensorInfo.Replace(this.SensorId, string.Empty).Trim();

                    }
                    #endregion
                        
                    #region Parse Probe factor
                    // Third line contains the probe factor
                    string[] probefactorParts = sourceData[2]
                        .Trim()
                        .Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                    // A probe factor line without a colon, or with nothing after it, throws
                    // IndexOutOfRangeException.
                    string probeFactorString = probefactorParts[1];
                    this.ProbeFactor = WeldetixCalibrationFileHelper.FromFloatString(probeFactorString);
                    #endregion

                    #region Parse frequency information
                    // Parse frequency information (unit values & values)
                    string[] frequencyUnitVals = sourceData[5]
                        .Trim()
                        .Replace('\t', ' ')
                        .Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Line 6 holds alternating value/unit tokens, e.g. "10 kHz 1 MHz" gives 2
                    // frequencies. An odd token count makes the loop read past the end and throw.
                    if (frequencyUnitVals.Length == 0)
                    {
                        throw new ArcAirException("MessageBox.FilesystemError.FileReadException.Message", ArcAirException.ExceptionLevel.Error);
                    }

                    this.FrequencyInformation = new List<FrequencyInformation>();
                    // Integer division, so a trailing lone value token does not count as a
                    // frequency.
                    this.CountOfFreqencies = frequencyUnitVals.Length / 2;
                    for (var i = 0; i < frequencyUnitVals.Length; i += 2)
                    {
                        float freqVal = WeldetixCalibrationFileHelper.FromFloatString(frequencyUnitVals[i]);
                        string unitStr = frequencyUnitVals[i + 1].Trim(); //as string
                        // A unit missing from the reverse map throws KeyNotFoundException, and a
                        // mapped value that is not an unsigned integer throws FormatException.
                        uint unitVal = uint.Parse(this.reverseUnitMapData[unitStr]); //as uint
                        FrequencyInformation fi = new FrequencyInformation(freqVal, unitStr, unitVal);
                        this.FrequencyInformation.Add(fi);
                    }
                    #endregion

                    #region Parse calibration point data

                    // Ccal rows start at line 7 and run until the first blank line or the end of
                    // the file. Each row must have exactly one value per frequency.
                    var ccalValues = ParseValueLines(6, sourceData, this.CountOfFreqencies);

                    this.CountOfCalibrationPoints = ccalValues.Count;
                    this.CalibrationPoints = new List<CalibrationPointData>();
                    // Gcal rows start three lines after the last Ccal row, skipping the blank line
                    // and two following lines. For example, 4 Ccal rows put the first Gcal row at
                    // index 13.
                    var gcalValues = ParseValueLines(6 + ccalValues.Count + 3, sourceData, this.CountOfFreqencies);

                    // Pairing is by row position. Fewer Gcal rows than Ccal rows throws
                    // KeyNotFoundException, and extra Gcal rows are ignored.
                    ParseCalibrationPoints(ccalValues, gcalValues);
                    #endregion

                }
            }
            catch (Exception ex)
            {
                // Only sourceData and reverseUnitMap are passed, so the "sensorName" slot shows
                // the whole line array.
                var message = "Error in constructor of WeldetixCalibrationFileData (sensorName : {0}, reverseUnitMap : {1}";

                if (_logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    _logger.Value.Warning(ex, message, sourceData, reverseUnitMap);
                }
                
                // Rethrow the exception to let the caller handle it
                throw;  
            }
        }   

        /// <summary>
        /// Parses C, G calibration values from the source file data array.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="lines">The file data array.</param>
        /// <param name="countOfFrequencies">The count of frequencies.</param>
        /// <returns>Dictionary of line and values.</returns>
        private Dictionary<int, float[]> ParseValueLines(int startIndex, string[] lines, int countOfFrequencies)
        {
            var valueLines = new Dictionary<int, float[]>();
            var valuesString = "";

            try
            {
                var valueLineIndex = 0;

                for (var i = startIndex; i < lines.Length; i++)
                {
                    // A null entry in lines throws NullReferenceException here.
                    valuesString = lines[i]
                        .Trim();

                    // A whitespace-only line also ends the block, because the line is trimmed
                    // first.
                    if (string.IsNullOrEmpty(valuesString))
                    {
                        // Stop parsing if line is empty 
                        break;
                    }

                    valuesString = valuesString.Replace('\t', ' ');
                    var values = valuesString.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                    // Tabs and repeated spaces are collapsed, so only the token count matters. A
                    // row with any other count aborts the whole parse.
                    if (values.Length != countOfFrequencies)
                    {
                        throw new ArcAirException("MessageBox.FilesystemError.FileReadException.Message", ArcAirException.ExceptionLevel.Error);
                    }

                    var valueLine = new float[countOfFrequencies];
                    var valueIndex = 0;
                    foreach (string v in values)
                    {
                        // Convert localized float-string to universal float value
                        var valAsFloat = WeldetixCalibrationFileHelper.FromFloatString(v.Trim());
                        valueLine[valueIndex] = valAsFloat;
                        valueIndex++;
                    }
                    // Keys run 0, 1, 2 in row order regardless of the start line.
                    // ParseCalibrationPoints relies on this to match the Ccal and Gcal rows at the
                    // same position.
                    valueLines.Add(valueLineIndex, valueLine);

                    // Next line
                    valueLineIndex++;
                }
                return valueLines;
            }
            catch (Exception ex)
            {
                var message = "Error in function ParseValueLines (startIndex : {0}, lines : {1}, countOfFrequencies : {2}";

                if (_logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    _logger.Value.Warning(ex, message, startIndex, lines, countOfFrequencies);
                }
                
                // Rethrow the exception to let the caller handle it
                throw;
            }
        }
        /// <summary>
        /// Parses C, G calibration values from the source file data array and builds the list of calibration points.
        /// </summary>
        /// <param name="ccalValues">C calibration values.</param>
        /// <param name="gcalValues">G calibration values.</param>
        private void ParseCalibrationPoints(Dictionary<int, float[]> ccalValues, Dictionary<int, float[]> gcalValues)
        {
            // Relies on the Dictionary enumerating keys in insertion order, which holds here
            // because entries are only ever added. This keeps the calibration points in file row
            // order.
            foreach (int calPointKey in ccalValues.Keys)
            {
                var ccalValue = ccalValues[calPointKey];
                var gcalValue = gcalValues[calPointKey];
                var calPointData = new CalibrationPointData
                {
                    FrequencyDependentValues = new List<FrequencyDependentData>()
                };
                // Both rows were checked to have exactly CountOfFreqencies values, so indexing
                // cannot overrun.
                for (var i = 0; i < this.CountOfFreqencies; i++)
                {
                    var cCal = ccalValue[i];
                    var gCal = gcalValue[i];
                    calPointData.FrequencyDependentValues.Add(new FrequencyDependentData(cCal, gCal));
                }
                this.CalibrationPoints.Add(calPointData);
            }
        }
    }
}
