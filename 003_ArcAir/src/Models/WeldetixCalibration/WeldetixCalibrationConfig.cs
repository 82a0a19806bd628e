namespace ArcAir.Models.WeldetixCalibration
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the Weldetix calibration configuration.
    /// </summary>
    public class WeldetixCalibrationConfig
    {
        /// <summary>
        /// Gets or sets the collection of Weldetix calibration data hierarchy.
        /// </summary>
        [JsonProperty("generations")]
        public List<Generation> Generations { get; set; }
    }
}
