/*
 * Records one change to a device as read from JSON: when it happened, which action was taken, and
 * the ids of the user and sensor involved, each under a fixed lowercase key.
 */
using Newtonsoft.Json;
using System;

namespace ArcAir.Models
{
    /// <summary>
    /// Änderung eines Geräts
    /// </summary>
    public class DataChange
    {
       
        private DateTime timestamp;
        private string action;
        private string userId;
        private string sensorId;

        #region Konstruktoren

        #endregion


        #region Properties

        /// <summary>
        /// Newtonsoft parses this into a DateTime; if the key is absent, the value stays
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get => timestamp; set => timestamp = value; }

        [JsonProperty("action")]
        public string Action { get => action; set => action = value; }

        [JsonProperty("userId")]
        public string UserId { get => userId; set => userId = value; }

        [JsonProperty("sensorId")]
        public string SensorId { get => sensorId; set => sensorId = value; }

        #endregion


        #region Methoden


        #endregion
    }
}
