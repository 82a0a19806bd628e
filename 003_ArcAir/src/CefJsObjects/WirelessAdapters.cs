using Arc.Communication.Common.Data;
using Newtonsoft.Json;
using System.Collections.Generic;

#pragma warning disable 1591

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// JSON shape returned to the page: the wireless adapter list plus an integer error code.
    /// </summary>
    internal class WirelessAdapters
    {
        [JsonProperty("adapters")]
        public List<SensorScanData> Adapters { get; set; }
        [JsonProperty("error")]
        public int Error { get; set; }
    }
}
