namespace ArcAir.Models.Experiments
{
    using Newtonsoft.Json;
    /// <summary>
    /// Represents a data model used for interacting with Weldetix SuWave systems.
    /// </summary>
    /// <remarks>
    /// This class provides properties to access and configure Weldetix SuWave runtime
    /// information, such as measurement points, unique identifiers, and experiment assignments.
    /// </remarks>
    public class WeldetixSuWaveModel
    {
        /// <summary>
        /// Gets or sets the name or identifier of the measuring point.
        /// </summary>
        [JsonProperty("measuringPoint")]
        public string MeasuringPoint { get; set; }
        /// <summary>
        /// Gets or sets the unique identifier associated with the current instance or operation.
        /// </summary>
        [JsonProperty("guid")]
        public string Guid { get; set; }
        /// <summary>
        /// Gets or sets the unique identifier for the experiment.
        /// </summary>
        [JsonProperty("experimentId")]
        public string ExperimentId { get; set; }
        /// <summary>
        /// Gets or sets the value indicating whether the VCD SuWave is enabled.
        /// </summary>
        [JsonProperty("isVCDSUWave")]
        public bool IsVCDSUWave { get; set; }
    }
}
