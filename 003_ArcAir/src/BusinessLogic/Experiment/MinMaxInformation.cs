/*
 * JSON model holding a guid and four minimum and maximum values kept as strings; Json.NET can fill
 * the private setters because each one carries JsonProperty.
 */
namespace ArcAir.BusinessLogic.Experiment
{
    using Newtonsoft.Json;

    public class MinMaxInformation
    {
        [JsonProperty("guid")]
        public string Guid { get; private set; }

        [JsonProperty("pmc1Min")]
        public string Pmc1Minimum { get; private set; }

        [JsonProperty("pmc1Max")]
        public string Pmc1Maximum { get; private set; }

        [JsonProperty("pmc6Min")]
        public string Pmc6Minimum { get; private set; }

        [JsonProperty("pmc6Max")]
        public string Pmc6Maximum { get; private set; }
    }
}
