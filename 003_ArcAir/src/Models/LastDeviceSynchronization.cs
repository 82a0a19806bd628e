/*
 * JSON model pairing a device id and name with its last audit trail sync time, which stays
 * DateTime.MinValue when that key is absent.
 */
using Newtonsoft.Json;
using System;

namespace ArcAir.Models
{
    public class LastDeviceSynchronization
    {
        // Default ctor for json deserialization
        public LastDeviceSynchronization() { }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("lastAuditTrailSyncTime")]
        public DateTime LastAuditTrailSyncTime { get; set; }
    }
}
