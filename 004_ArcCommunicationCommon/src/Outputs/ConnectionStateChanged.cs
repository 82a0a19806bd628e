using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Newtonsoft.Json;

namespace Arc.Communication.Common.Outputs
{
    /// <summary>
    /// JSON shape sent to the page's connection callback: the sensor and its new state.
    /// </summary>
    public class ConnectionStateChanged
    {
        [JsonProperty("sensor")]
        public SensorScanData Sensor { get; set; }
        [JsonProperty("newState")]
        public ConnectionState NewState { get; set; }
    }
}
