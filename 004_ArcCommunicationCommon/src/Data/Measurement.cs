using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// Class Measurement.
    /// </summary>
    public class Measurement
    {
        private uint _channel;
        private float _value;
        /// <summary>
        /// Unit is a numeric code here, unlike the string unit in MeasurementChannel.
        /// </summary>
        private uint _unit;
        /// <summary>
        /// Min and Max are stored as given; nothing checks that Min &lt;= Value &lt;= Max or Min
        /// &lt;= Max.
        /// </summary>
        private float _min;
        private float _max;

        /// <summary>
        /// Initializes a new instance of the <see cref="Measurement"/> class.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        public Measurement()
        {
        }

        public Measurement(uint channel, float value, uint unit, float min, float max)
        {
            // Assignment order does not matter; setters only store the values.
            this.Value = value;
            this.Unit = unit;
            this.Min = min;
            this.Max = max;
            this.Channel = channel;
        }
        #region Attributes
        /// <summary>
        /// Gets or sets the channel.
        /// </summary>
        /// <value>The channel.</value>
        [JsonProperty("channel")]
        public uint Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }
        /// <summary>
        /// The PMC number: the channel under the name the BLE scan data uses.
        /// </summary>
        [JsonIgnore]
        public uint Number
        {
            get { return Channel; }
            set { Channel = value; }
        }
	    /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [JsonProperty("value")]
        public float Value
	    {
            get { return _value; }
            set { _value = value; }
	    }
        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        [JsonProperty("unit")]
        public uint Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
	    /// <summary>
        /// Gets or sets the min.
        /// </summary>
        /// <value>The min.</value>
        [JsonProperty("min")]
        public float Min
	    {
            get { return _min; }
            set { _min = value; }
	    }
        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        /// <value>The max.</value>
        [JsonProperty("max")]
        public float Max
	    {
            get { return _max; }
            set { _max = value; }
	    }

        [JsonProperty("byteOffset")]
        public int ByteOffset { get; set; }

        [JsonProperty("measType")]
        public MeasType MeasType { get; set; }

        [JsonProperty("quantity")]
        public uint Quantity { get; set; }

        [JsonProperty("broadcastErrorCode")]
        public uint BroadcastErrorCode { get; set; }

        [JsonProperty("broadcastWarningCode")]
        public uint BroadcastWarningCode { get; set; }
	    #endregion
    }
}
