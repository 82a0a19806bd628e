/*
 * JSON shape sent to the browser page: the available COM ports and an integer error code.
 */
using Arc.Communication.Common.Data;
using Newtonsoft.Json;
using System.Collections.Generic;

#pragma warning disable 1591

namespace ArcAir.CefJsObjects
{
    internal class AvailComPorts
    {
        [JsonProperty("comPorts")]
        public List<AvailComPort> ComPorts { get; set; }
        [JsonProperty("error")]
        public int Error { get; set; }
    }
}
