namespace ArcAir.Models.WeldetixCalibration
{
    using Newtonsoft.Json;
    /// <summary>
    /// Represents information about a specific frequency, including its value, unit, and unit value.
    /// </summary>
    public class FrequencyInformation
    {
        /// <summary>
        /// Gets or sets the frequency value.
        /// </summary>
        [JsonProperty("_frequencyValue")]
        public float FrequencyValue { get; set; }

        /// <summary>
        /// Gets or sets the unit used to represent the frequency value.
        /// </summary>
        [JsonProperty("_frequencyUnit")]
        public string FrequencyUnit { get; set; }

        /// <summary>
        /// Gets or sets the numeric value associated with the frequency unit.
        /// </summary>
        [JsonProperty("_frequencyUnitValue")]
        public uint FrequencyUnitValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrequencyInformation"/> class.
        /// </summary>
        /// <param name="value">The frequency value.</param>
        /// <param name="unitStr">The unit as string.</param>
        /// <param name="unitValue">The unit as uint.</param>
        public FrequencyInformation(float value, string unitStr, uint unitValue)
        {
            // The parameter names differ from the JSON keys, so Json.NET cannot match them and
            // passes zero and null to this constructor. It then fills the values through the
            // public setters, so those setters must stay public.
            this.FrequencyValue = value;
            this.FrequencyUnit = unitStr;
            this.FrequencyUnitValue = unitValue;
        }
    }
}
