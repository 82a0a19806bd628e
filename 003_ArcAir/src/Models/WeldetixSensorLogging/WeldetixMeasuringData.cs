/*
 * Holds one exported measurement row with every reading stored as a string. The scan-data
 * constructor copies the timestamp, comment, events and status code, and turns the measurement
 * channels into display strings, most with two decimals and Alpha with six. FormatPropertyValue
 * returns a reformatted shallow copy of a row, and GetStatusText turns the stored status code back
 * into text. Rows read from JSON skip that constructor, so their strings hold whatever the JSON
 * held.
 */
using Arc.Common.Util;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace ArcAir.Models.WeldetixSensorLogging
{
    /// <summary>
    /// Represents a class used to store information for a row of the measurement data exported using Csv 
    /// </summary>
    public class WeldetixMeasuringData
    {
        /// <summary>
        /// Leaves every string null and Timestamp at DateTime.MinValue.
        /// </summary>
        public WeldetixMeasuringData() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="weldetixSensorScanData"></param>
        public WeldetixMeasuringData(WeldetixSensorScanData weldetixSensorScanData)
        { 
            Timestamp = weldetixSensorScanData.Timestamp;
            
            Comment = weldetixSensorScanData.Comment;

            // The same ArrayList instance is shared with the scan data, so a change through one
            // shows in the other.
            Events = weldetixSensorScanData.Events;

            // Stored as text so that GetStatusText can match "0", "1" or "2"; a PmcStatus of 1
            // becomes "1", which reads "Calibration Pending".
            SensorStatus = weldetixSensorScanData.PmcStatus.ToString();

            FrequencyUnit = weldetixSensorScanData.WeldetixData.FrequencyUnit;
            // Throws if WeldetixData or its FScanValues is null; the scan list is copied as display
            // strings.
            FScanValues = weldetixSensorScanData.WeldetixData.FScanValues.Select(v => v.DisplayValue).ToList();

            // Inoculation Time
            InoculationTime = string.Empty;

            ConductivityValue = weldetixSensorScanData.WeldetixData.GetMeasurementChannel2DecimalPlaceString(Arc.Communication.Common.Data.MeasurementChannelNumber.Conductivity);
            PermittivityValue = weldetixSensorScanData.WeldetixData.GetMeasurementChannel2DecimalPlaceString(Arc.Communication.Common.Data.MeasurementChannelNumber.Permittivity);
            // Cell density and temperature come from the Pmc1 and Pmc6 values of the scan data
            // rather than from measurement channels.
            CellDensityValue = ExportHelper.Format2DecimalPlaceString((double?)weldetixSensorScanData.Pmc1Value);
            TemperatureValue = ExportHelper.Format2DecimalPlaceString((double)weldetixSensorScanData.Pmc6Value);

            // Freq of the steepest slope
            FcValue = weldetixSensorScanData.WeldetixData.GetMeasurementChannel2DecimalPlaceString(Arc.Communication.Common.Data.MeasurementChannelNumber.Fc);

            // Delta Eps
            DeltaEps = weldetixSensorScanData.WeldetixData.GetMeasurementChannel2DecimalPlaceString(Arc.Communication.Common.Data.MeasurementChannelNumber.DeltaEps);

            // Alpha
            Alpha = weldetixSensorScanData.WeldetixData.GetMeasurementChannelStringValue(Arc.Communication.Common.Data.MeasurementChannelNumber.Alpha, "#0.000000");

            // R2
            ColeFitR2 = weldetixSensorScanData.WeldetixData.GetMeasurementChannel2DecimalPlaceString(Arc.Communication.Common.Data.MeasurementChannelNumber.ColeFitR2);

            // RMSE
            ColeFitRmse = weldetixSensorScanData.WeldetixData.GetMeasurementChannel2DecimalPlaceString(Arc.Communication.Common.Data.MeasurementChannelNumber.ColeFitRmse);
        }

        /// <summary>
        /// Works on the argument, not on this instance, and leaves the argument unchanged:
        /// MemberwiseClone copies every property, and then the value strings on the copy are
        /// replaced.
        /// </summary>
        public WeldetixMeasuringData FormatPropertyValue(WeldetixMeasuringData data)
        {
            WeldetixMeasuringData newData = (WeldetixMeasuringData)data.MemberwiseClone();
            // With a null or empty scan list, the copy keeps the same list instance as the
            // original; otherwise it gets a new list.
            if (data.FScanValues != null && data.FScanValues.Count > 0)
            {
                newData.FScanValues = data.FScanValues.Select(v => ExportHelper.Format2DecimalPlaceString(v)).ToList();
            }

            // Reformatting takes the row's existing strings as input, so values already formatted
            // by the constructor are formatted a second time.
            newData.ConductivityValue = ExportHelper.Format2DecimalPlaceString(data.ConductivityValue);
            newData.PermittivityValue = ExportHelper.Format2DecimalPlaceString(data.PermittivityValue);
            newData.CellDensityValue = ExportHelper.Format2DecimalPlaceString(data.CellDensityValue);
            newData.TemperatureValue = ExportHelper.Format2DecimalPlaceString(data.TemperatureValue);
            newData.FcValue = ExportHelper.Format2DecimalPlaceString(data.FcValue);
            newData.DeltaEps = ExportHelper.Format2DecimalPlaceString(data.DeltaEps);
            // Alpha keeps the six-decimal pattern "#0.000000" from the constructor, a pattern that
            // renders 0.5 as 0.500000.
            newData.Alpha = ExportHelper.FormatValueString(data.Alpha, "#0.000000");
            newData.ColeFitR2 = ExportHelper.Format2DecimalPlaceString(data.ColeFitR2);
            newData.ColeFitRmse = ExportHelper.Format2DecimalPlaceString(data.ColeFitRmse);

            // Events remains a single reference shared by the original and the copy, since
            // MemberwiseClone is shallow.
            return newData;
        }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Untyped ArrayList, so its elements serialize as whatever objects it holds.
        /// </summary>
        [JsonProperty("events")]
        public ArrayList Events { get; set; }

        [JsonProperty("sensorStatus")]
        public string SensorStatus { get; set; }

        [JsonProperty("frequencyUnit")]
        public string FrequencyUnit { get; set; }

        /// <summary>
        /// Display strings rather than numbers, so the JSON output carries the formatted text.
        /// </summary>
        [JsonProperty("fScanValues")]
        public List<string> FScanValues { get; set; }

        [JsonProperty("inoculationTime")]
        public string InoculationTime { get; set; }

        [JsonProperty("conductivityValue")]
        public string ConductivityValue { get; set; }

        [JsonProperty("permittivityValue")]
        public string PermittivityValue { get; set; }

        [JsonProperty("cellDensityValue")]
        public string CellDensityValue { get; set; }

        [JsonProperty("temperatureValue")]
        public string TemperatureValue { get; set; }

        [JsonProperty("fcValue")]
        public string FcValue { get; set; }

        [JsonProperty("deltaEps")]
        public string DeltaEps { get; set; }

        [JsonProperty("alpha")]
        public string Alpha { get; set; }

        [JsonProperty("coleFitR2")]
        public string ColeFitR2 { get; set; }

        [JsonProperty("coleFitRmse")]
        public string ColeFitRmse { get; set; }

        /// <summary>
        /// Returns text only for the exact strings "0", "1" and "2"; null, an empty string or any
        /// other code gives "Unknown". It mirrors the numeric switch in
        /// WeldetixSensorScanData.GetStatusText.
        /// </summary>
        public string GetStatusText()
        {
            switch (SensorStatus)
            {
                case "0":
                    return "OK";

                case "1":
                    return "Calibration Pending";

                case "2":
                    return "Cleaning Recommended";

                default:
                    return "Unknown";
            }
        }
    }
}
