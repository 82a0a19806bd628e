/*
 * Holds display settings exchanged as JSON: the current sensor password, two earlier ones, default
 * and service passwords, language, version, a timestamp and two flags. Each property wraps a plain
 * field and carries a fixed JSON key, so renaming a property keeps the wire format but changing a
 * key string breaks it. No constructor sets anything, so strings stay null and flags stay false
 * until they are assigned or deserialized.
 */
using Newtonsoft.Json;
using System;

namespace ArcAir.Models
{
    /// <summary>
    /// Konfigurationseinstellungen auf dem Display
    /// </summary>
    public class Configuration
    {
        private string sensorPassword;
        private string previousSensorPassword1;
        private string previousSensorPassword2;
        private string defaultSensorPassword;
        private string serviceSensorPassword;
        private string lang;
        private string version;
        /// <summary>
        /// Newtonsoft parses this into a DateTime, so the JSON value must be a date it can read; if
        /// the key is missing, the value stays DateTime.MinValue.
        /// </summary>
        private DateTime timestamp;
        private bool isVersionDowngradeTime;
        private bool electronicReportSigningEnabled;

        #region Konstruktoren

        #endregion


        #region Properties

        [JsonProperty("sensorPassword")]
        public string SensorPassword { get => sensorPassword; set => sensorPassword = value; }

        /// <summary>
        /// This and PreviousSensorPassword2 are two separate string slots, not a list, so code that
        /// handles earlier passwords must touch each one by name.
        /// </summary>
        [JsonProperty("previousSensorPassword1")]
        public string PreviousSensorPassword1 { get => previousSensorPassword1; set => previousSensorPassword1 = value; }


        [JsonProperty("previousSensorPassword2")]
        public string PreviousSensorPassword2 { get => previousSensorPassword2; set => previousSensorPassword2 = value; }

        [JsonProperty("defaultSensorPassword")]
        public string DefaultSensorPassword { get => defaultSensorPassword; set => defaultSensorPassword = value; }

        [JsonProperty("serviceSensorPassword")]
        public string ServiceSensorPassword { get => serviceSensorPassword; set => serviceSensorPassword = value; }

        [JsonProperty("lang")]
        public string Lang { get => lang; set => lang = value; }

        [JsonProperty("version")]
        public string Version { get => version; set => version = value; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get => timestamp; set => timestamp = value; }

        [JsonProperty("isVersionDowngradeTime")]
        public bool IsVersionDowngradeTime { get => isVersionDowngradeTime; set => isVersionDowngradeTime = value; }

        [JsonProperty("electronicReportSigningEnabled")]
        public bool ElectronicReportSigningEnabled { get => electronicReportSigningEnabled; set => electronicReportSigningEnabled = value; }

        #endregion


        #region Methoden


        #endregion
    }
}
