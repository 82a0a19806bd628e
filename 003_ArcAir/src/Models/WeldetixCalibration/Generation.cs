namespace ArcAir.Models.WeldetixCalibration
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a generation of serial numbers and their associated calibration values,
    /// as part of the Weldetix calibration process.
    /// </summary>
    public class Generation
    {
        /// <summary>
        /// Gets or sets the name of the generation.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the collection of calibration steps for this generation.
        /// </summary>
        [JsonProperty("steps")]
        public List<Step> Steps { get; set; }
    }
}
