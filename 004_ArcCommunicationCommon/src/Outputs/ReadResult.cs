using Newtonsoft.Json;

namespace Arc.Communication.Common.Outputs
{
    /// <summary>
    /// JSON shape returned to the page: the register content as "[1,20]" plus an integer error code.
    /// </summary>
    public class ReadResult
    {
        [JsonProperty("encodedRegContent")]
        public string EncodedRegContent { get; set; }
        [JsonProperty("error")]
        public int Error { get; set; }
    }
}
