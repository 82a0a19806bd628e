using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// Transmission and reflection reading with its unit, tagged with the experiment it belongs to.
    /// </summary>
    public class DencyteeData
    {
        /// <summary>
        /// Null means no reading was supplied, not a zero value.
        /// </summary>
        private float? _transmissionValue;
        private string _transmissionUnit;
        private float? _reflectionValue;
        private string _reflectionUnit;
        private string _experimentId;
        private uint _experimentDataId;

        #region Attributes
       
        /// <summary>
        /// Gets or sets the transmission value.
        /// </summary>
        /// <value>The transmission value.</value>
        [JsonProperty("transmissionValue")]
        public float? TransmissionValue
        {
            get { return _transmissionValue; }
            set { _transmissionValue = value; }
        }

        /// <summary>
        /// Gets or sets the transmission unit.
        /// </summary>
        /// <value>The transmission unit.</value>
        [JsonProperty("transmissionUnit")]
        public string TransmissionUnit
        {
            get { return _transmissionUnit; }
            set { _transmissionUnit = value; }
        }
        /// <summary>
        /// Gets or sets the reflection value.
        /// </summary>
        /// <value>The reflection value.</value>
        [JsonProperty("reflectionValue")]
        public float? ReflectionValue
        {
            get { return _reflectionValue; }
            set { _reflectionValue = value; }
        }

        /// <summary>
        /// Gets or sets the reflection unit.
        /// </summary>
        /// <value>The reflection unit.</value>
        [JsonProperty("reflectionUnit")]
        public string ReflectionUnit
        {
            get { return _reflectionUnit; }
            set { _reflectionUnit = value; }
        }
        /// <summary>
        /// No JsonProperty, so Json.NET serializes this under its member name, lower-case here
        /// unlike the other classes.
        /// </summary>
        public string experimentId
        {
            get { return _experimentId; }
            set { _experimentId = value; }
        }

        /// <summary>
        /// No JsonProperty; defaults to 0 when absent.
        /// </summary>
        public uint experimentDataId
        {
            get { return _experimentDataId; }
            set { _experimentDataId = value; }
        }
        #endregion
    }
}
