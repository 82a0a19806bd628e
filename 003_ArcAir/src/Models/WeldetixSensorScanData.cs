using Arc.Communication.Common.Data;
using Newtonsoft.Json;
using System;
using System.Collections;

namespace ArcAir.Models
{
    /// <summary>
    /// Represents a class to store Scan data of an Weldetix sensor 
    /// </summary>
    public class WeldetixSensorScanData : SensorViewModel
    {
        // Default ctor for json deserialization
        public WeldetixSensorScanData() { }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("weldetixLoggingId")]
        public Guid? WeldetixLoggingId { get; set; }

        [JsonProperty("events")]
        public ArrayList Events { get; set; }

        /// <summary>
        /// Same code-to-text mapping as WeldetixMeasuringData.GetStatusText; keep the two in step.
        /// </summary>
        public string GetStatusText()
        {
            switch (PmcStatus)
            {
                case 0:
                    return "OK";

                case 1:
                    return "Calibration Pending";

                case 2:
                    return "Cleaning Recommended";

                default:
                    return "Unknown";
            }
        }
    }
}
