namespace ArcAir.Models
{
    using Newtonsoft.Json;
    using System;
    /// <summary>
    /// Represents general information containing the last sync time for log operations.
    /// </summary>
    public class GeneralInfo
    {
        /// <summary>
        /// Gets or sets the last synchronization time for the log.
        /// </summary>
        /// <remarks>
        /// This property represents the most recent time when the log data was synchronized.
        /// </remarks>
        [JsonProperty("logLastSyncTime")]
        public DateTime LogLastSyncTime { get; set; }
    }
}
