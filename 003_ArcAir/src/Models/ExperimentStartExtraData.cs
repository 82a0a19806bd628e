namespace ArcAir.Models
{
    using Newtonsoft.Json;
    using System;
    /// <summary>
    /// Represents additional data collected at the start of an experiment, including calibration, sensor type, and environmental parameters.
    /// </summary>
    public class ExperimentStartExtraData
    {
        /// <summary>
        /// Gets or sets the unique identifier for the experiment.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> representing the experiment's unique identifier.
        /// </value>
        public string ExperimentId { get; set; }

        /// <summary>
        /// Gets or sets the offset value.
        /// </summary>
        [JsonProperty("offset")]
        public float? Offset { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> representing the unique serial number.
        /// </value>
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the cell factor value.
        /// </summary>
        [JsonProperty("cellFactor")]
        public float? CellFactor { get; set; }

        /// <summary>
        /// Gets or sets the cell type mode
        /// </summary>
        [JsonProperty("cellTypeMode")]
        public string CellTypeMode { get; set; }

        /// <summary>
        /// Gets or sets the moving average value
        /// </summary>
        [JsonProperty("movingAverage")]
        public int? MovingAverage { get; set; }

        /// <summary>
        /// Gets or sets the Fc value
        /// </summary>
        [JsonProperty("fcValue")]
        public float? FcValue { get; set; }

        /// <summary>
        /// Gets or sets the Fc unit
        /// </summary>
        [JsonProperty("fcUnit")]
        public string FcUnit { get; set; }

        /// <summary>
        /// Gets or sets the Fhigh value
        /// </summary>
        [JsonProperty("fHighValue")]
        public float? FHighValue { get; set; }

        /// <summary>
        /// Gets or sets the Fhigh unit
        /// </summary>
        [JsonProperty("fHighUnit")]
        public string FHighUnit { get; set; }

        /// <summary>
        /// Gets or sets the firmware version
        /// </summary>
        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the connection type
        /// </summary>
        [JsonProperty("connectionType")]
        public string ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the correlation model
        /// </summary>
        [JsonProperty("correlationModel")]
        public string CorrelationModel { get; set; }

        /// <summary>
        /// Gets or sets the checksum value
        /// </summary>
        [JsonProperty("checksumValue")]
        public string ChecksumValue { get; set; }

        /// <summary>
        /// Gets or sets the creation date of the correlation model
        /// </summary>
        [JsonProperty("creationDateOfCorrelationModel")]
        public DateTime? CreationDateOfCorrelationModel { get; set; }

        /// <summary>
        /// Gets or sets the flag for Weldetix Advanced
        /// </summary>
        [JsonProperty("isWeldetixAdvanced")]
        public bool IsWeldetixAdvanced { get; set; }

        /// <summary>
        /// Gets or sets the sensor type
        /// </summary>
        [JsonProperty("sensorType")]
        public string SensorType { get; set; }

        /// <summary>
        /// Gets or sets the GUID
        /// </summary>
        [JsonProperty("guid")]
        public string Guid { get; set; }
    }
}
