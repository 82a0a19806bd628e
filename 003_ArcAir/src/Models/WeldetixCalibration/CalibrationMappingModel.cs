namespace ArcAir.Models.WeldetixCalibration
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a data structure containing calibration-specific values and frequency-dependent measurements.
    /// </summary>
    public class CalibrationPointData
    {
        /// <summary>
        /// Gets or sets the list of frequency-dependent data points used in calibration.
        /// Each <see cref="FrequencyDependentData"/> instance in the list contains values corresponding to a specific frequency.
        /// </summary>
        [JsonProperty("_frequencyDependentValues")]
        public List<FrequencyDependentData> FrequencyDependentValues { get; set; }
    }

    /// <summary>
    /// Represents a data structure that holds the Ccal and Gcal calibration values
    /// for a single frequency.
    /// </summary>
    public class FrequencyDependentData
    {
        /// <summary>
        /// Gets or sets the Ccal calibration value.
        /// </summary>
        [JsonProperty("_ccalValue")]
        public float CcalValue { get; set; }

        /// <summary>
        /// Gets or sets the Gcal calibration value.
        /// </summary>
        [JsonProperty("_gcalValue")]
        public float GcalValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrequencyDependentData"/> class.
        /// </summary>
        /// <param name="cCalValue">The Ccal value in the given frequency.</param>
        /// <param name="gCalValue">The Gcal value in the given frequency.</param>
        public FrequencyDependentData(float cCalValue, float gCalValue)
        {
            // Json.NET has no parameterless constructor here, so it matches the JSON keys
            // "_ccalValue" and "_gcalValue" to these parameters by name, ignoring case. Renaming a
            // parameter away from its property name leaves that value at zero on deserialization.
            this.CcalValue = cCalValue;
            this.GcalValue = gCalValue;
        }
    }
}
