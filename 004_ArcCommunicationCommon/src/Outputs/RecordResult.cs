using Newtonsoft.Json;

namespace Arc.Communication.Common.Outputs
{
    /// <summary>
    /// JSON shape returned to the page: the record data as "[1,20]" plus an integer error code.
    /// </summary>
    public class RecordResult
    {
        [JsonProperty("encodedRecordData")]
        public string EncodedRecordData { get; set; }
        [JsonProperty("error")]
        public int Error { get; set; }
    }
}
