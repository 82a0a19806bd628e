/*
 * Holds chart display settings that Newtonsoft.Json maps to camelCase JSON keys: a raw sensor id,
 * a minimum and maximum Y value for each of four series (pmc1, pmc6, cond, fScan), and an
 * auto-scale flag.
 */
using Newtonsoft.Json;

namespace ArcAir.Models
{
    public class WeldetixChartConfiguration
    {
        [JsonProperty("rawSensorId")]
        public string RawSensorId { get; set; }
        /// <summary>
        /// Each series has a Min/Max pair of floats. No code here checks that the minimum is below
        /// the maximum.
        /// </summary>
        [JsonProperty("pmc1MinValueY")]
        public float Pmc1MinValueY { get; set; }
        [JsonProperty("pmc1MaxValueY")]
        public float Pmc1MaxValueY { get; set; }
        [JsonProperty("pmc6MinValueY")]
        public float Pmc6MinValueY { get; set; }
        [JsonProperty("pmc6MaxValueY")]
        public float Pmc6MaxValueY { get; set; }
        [JsonProperty("condMinValueY")]
        public float CondMinValueY { get; set; }
        [JsonProperty("condMaxValueY")]
        public float CondMaxValueY { get; set; }
        [JsonProperty("fScanMinValueY")]
        public float FScanMinValueY { get; set; }
        [JsonProperty("fScanMaxValueY")]
        public float FScanMaxValueY { get; set; }
        [JsonProperty("isAutoScaleEnabled")]
        public bool IsAutoScaleEnabled { get; set; }
    }
}
