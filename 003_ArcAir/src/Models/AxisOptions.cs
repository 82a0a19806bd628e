using Newtonsoft.Json;

namespace ArcAir.Models
{
    /// <summary>
    /// Class which handles ploting chart's axes options
    /// </summary>
    public class AxisOptions
    {
        ///<summary>
        /// Minimum value on PMC1 axis
        /// </summary>
        [JsonPropertyAttribute("pmc1MinValueY")]
        public float? Pmc1MinValueY { get; set; }

        ///<summary>
        /// Maximum value on PMC1 axis
        /// </summary>
        [JsonPropertyAttribute("pmc1MaxValueY")]
        public float? Pmc1MaxValueY { get; set; }

        ///<summary>
        /// Scale start on PMC1 axis
        /// </summary>
        [JsonPropertyAttribute("pmc1ScaleStartY")]
        public float? Pmc1ScaleStartY { get; set; }

        ///<summary>
        /// Scale end on PMC1 axis
        /// </summary>
        [JsonPropertyAttribute("pmc1ScaleEndY")]
        public float? Pmc1ScaleEndY { get; set; }

        ///<summary>
        /// Minimum value on PMC6 axis
        /// </summary>
        [JsonPropertyAttribute("pmc6MinValueY")]
        public float? Pmc6MinValueY { get; set; }

        ///<summary>
        /// Maximum value on PMC6 axis
        /// </summary>
        [JsonPropertyAttribute("pmc6MaxValueY")]
        public float? Pmc6MaxValueY { get; set; }

        ///<summary>
        /// Scale start on PMC6 axis
        /// </summary>
        [JsonPropertyAttribute("pmc6ScaleStartY")]
        public float? Pmc6ScaleStartY { get; set; }

        ///<summary>
        /// Scale end on PMC6 axis
        /// </summary>
        [JsonPropertyAttribute("pmc6ScaleEndY")]
        public float? Pmc6ScaleEndY { get; set; }

        ///<summary>
        /// Minimum value on COND axis
        /// </summary>
        [JsonPropertyAttribute("condMinValueY")]
        public float? CondMinValueY { get; set; }

        ///<summary>
        /// Maximum value on COND axis
        /// </summary>
        [JsonPropertyAttribute("condMaxValueY")]
        public float? CondMaxValueY { get; set; }

        ///<summary>
        /// Scale start on COND axis
        /// </summary>
        [JsonPropertyAttribute("condScaleStartY")]
        public float? CondScaleStartY { get; set; }

        ///<summary>
        /// Scale end on COND axis
        /// </summary>
        [JsonPropertyAttribute("condScaleEndY")]
        public float? CondScaleEndY { get; set; }
    }
}
