namespace ArcAir.Models.WeldetixCalibration
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a single calibration step configuration used in the generation of serial numbers.
    /// </summary>
    public class Step
    {
        /// <summary>
        /// Gets or sets the step number in the calibration process.
        /// </summary>
        [JsonProperty("stepNumber")]
        public int StepNumber { get; set; }

        /// <summary>
        /// Gets or sets the amount of standard solution in milliliters to be used in the step.
        /// </summary>
        [JsonProperty("millilitersStandardSolution")]
        public float MillilitersStandardSolution { get; set; }

        /// <summary>
        /// Gets or sets the amount of distilled water in milliliters to be used.
        /// </summary>
        [JsonProperty("millilitersDistilledWater")]
        public float MillilitersDistilledWater { get; set; }

        /// <summary>
        /// Gets or sets the minimum conductivity value expected during the step.
        /// </summary>
        [JsonProperty("conductivityMinimum")]
        public float ConductivityMinimum { get; set; }

        /// <summary>
        /// Gets or sets the maximum conductivity value expected during the step.
        /// </summary>
        [JsonProperty("conductivityMaximum")]
        public float ConductivityMaximum { get; set; }
    }
}
