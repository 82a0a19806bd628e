using Newtonsoft.Json;

#pragma warning disable 1591

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// JSON shape returned to the page: whether a dongle is present plus an integer error code.
    /// </summary>
    internal class DongleExistence
    {
        [JsonProperty("hasDongle")]
        public bool HasDongle { get; set; }
        [JsonProperty("error")]
        public int Error { get; set; }
    }
}
