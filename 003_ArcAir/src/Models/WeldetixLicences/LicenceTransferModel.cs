namespace ArcAir.Models.WeldetixLicences
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    /// <summary>
    /// Represents an Weldetix licence
    /// </summary>
    public class Licence
    {
        /// <summary>
        /// Gets or sets the licence ID
        /// </summary>
        [JsonProperty("licenceId")]
        public int LicenceId { get; set; }

        /// <summary>
        /// Gets or sets the licence type
        /// </summary>
        [JsonProperty("licenceType")]
        public string LicenceType { get; set; }
    }

    /// <summary>
    /// Represents licence transfer data for Weldetix sensor
    /// </summary>
    public class LicenceTransferData
    {
        /// <summary>
        /// Gets or sets the raw sensor ID
        /// </summary>
        [JsonProperty("rawSensorId")]
        public string RawSensorId { get; set; }

        /// <summary>
        /// Gets or sets the sensor serial number
        /// </summary>
        [JsonProperty("sensorSerialNumber")]
        public string SensorSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the list of licences
        /// </summary>
        [JsonProperty("licenceList")]
        public List<Licence> LicenceList { get; set; }
    }
}
