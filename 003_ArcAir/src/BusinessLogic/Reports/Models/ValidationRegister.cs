/*
 * Holds one register entry for JSON exchange; the raw byte Value has no JsonProperty attribute, so
 * the lowercase "value" key belongs to ValueAsString, the text form.
 */
namespace ArcAir.BusinessLogic.Reports.Models
{
    using Newtonsoft.Json;

    public class ValidationRegister
    {
        [JsonProperty("register")]
        public ushort Register { get; set; }

        [JsonProperty("dataSource")]
        public byte DataSource { get; set; }

        [JsonProperty("subValidationNumber")]
        public byte SubValidationNumber { get; set; }

        [JsonProperty("validationNumber")]
        public int ValidationNumber { get; set; }

        public byte[] Value { get; set; }

        [JsonProperty("value")]
        public string ValueAsString { get; set; }
    }
}
