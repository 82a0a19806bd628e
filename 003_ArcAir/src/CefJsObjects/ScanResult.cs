using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

#pragma warning disable 1591

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// JSON shape sent to the page's scan result callback: the sensors found plus the scan result.
    /// </summary>
    internal class ScanResult
    {
        [JsonProperty("sensors")]
        public List<SensorScanData> Sensors { get; set; }
        [JsonProperty("result")]
        public DeviceScanResult Result { get; set; }
    }
}
