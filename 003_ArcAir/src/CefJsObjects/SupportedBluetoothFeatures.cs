using Arc.Communication.Common.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

#pragma warning disable 1591

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// JSON shape returned to the page: the supported Bluetooth features plus an integer error code.
    /// </summary>
    internal class SupportedBluetoothFeatures
    {
        [JsonProperty("features")]
        public List<BluetoothFeature> Features { get; set; }
        [JsonProperty("error")]
        public int Error { get; set; }
    }
}
