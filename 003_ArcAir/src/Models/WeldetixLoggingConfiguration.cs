/*
 * JSON model holding names, a sampling time, sensor settings, one unit string per measured
 * quantity, a start time and a list of scan values; it carries data only and checks nothing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ArcAir.Models
{

    public class WeldetixLoggingConfiguration
    {
        public WeldetixLoggingConfiguration()
        { }

        /// <summary>
        /// Guid.Empty when the key is absent.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("batchName")]
        public string BatchName { get; set; }

        [JsonProperty("loggingName")]
        public string LoggingName { get; set; }

        /// <summary>
        /// When absent from the JSON, this and the other int and float properties stay 0.
        /// </summary>
        [JsonProperty("samplingTime")]
        public int SamplingTime { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("exportPath")]
        public string ExportPath { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("offset")]
        public float Offset { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("cellFactor")]
        public float CellFactor { get; set; }

        [JsonProperty("cellTypeMode")]
        public string CellTypeMode { get; set; }

        [JsonProperty("movingAverage")]
        public int MovingAverage { get; set; }

        /// <summary>
        /// The value and its unit in FcUnit are stored apart and never checked against each other;
        /// the same holds for FHighValue and FHighUnit.
        /// </summary>
        [JsonProperty("fcValue")]
        public float FcValue { get; set; }

        [JsonProperty("fcUnit")]
        public string FcUnit { get; set; }

        [JsonProperty("fHighValue")]
        public float FHighValue { get; set; }

        [JsonProperty("fHighUnit")]
        public string FHighUnit { get; set; }

        [JsonProperty("conductivityUnit")]
        public string ConductivityUnit { get; set; }

        [JsonProperty("permittivityUnit")]
        public string PermittivityUnit { get; set; }

        [JsonProperty("cellDensityUnit")]
        public string CellDensityUnit { get; set; }

        [JsonProperty("temperatureUnit")]
        public string TemperatureUnit { get; set; }

        [JsonProperty("frequencyUnit")]
        public string FrequencyUnit { get; set; }

        /// <summary>
        /// Non-nullable, so an absent key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("startDateTime")]
        public DateTime StartDateTime { get; set; }

        /// <summary>
        /// Elements are nullable, so a JSON array such as [1.5, null, 2] keeps its gaps as null
        /// entries.
        /// </summary>
        [JsonProperty("fScanValues")]
        public List<double?> FScanValues { get; set; }

        [JsonProperty("rawSensorId")]
        public string RawSensorId { get; set; }
    }
}
