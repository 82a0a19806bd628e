/*
 * Holds one channel reading, marked primary or not, with an optional value and an optional min/max
 * range, plus measuring point and timestamp text. WeldetixData finds a channel by comparing
 * ChannelNumber with a MeasurementChannelNumber value cast to uint. It selects the channels of one
 * scan by exact string equality on Timestamp.
 */
using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// The sensor measurement value.
    /// </summary>
    public class MeasurementChannel
    {
        private bool _isPrimary;
        private uint _channelNumber;
        private string _name;
        /// <summary>
        /// A null value comes back as null from WeldetixData.GetMeasurementChannelValue and is
        /// passed to the ExportHelper formatters.
        /// </summary>
        private double? _value;
        private string _unit;
        /// <summary>
        /// Stored as _minValue and _maxValue but exposed as Min and Max, under the JSON keys "min"
        /// and "max".
        /// </summary>
        private double? _minValue;
        private double? _maxValue;
        private string _measuringPoint;
        private string _timestamp;

        #region Attributes
        [JsonProperty("isPrimary")]
        public bool IsPrimary
        {
            get { return _isPrimary; }
            set { _isPrimary = value; }
        }

        [JsonProperty("channelNumber")]
        public uint ChannelNumber
        {
            get { return _channelNumber; }
            set { _channelNumber = value;}
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [JsonProperty("value")]
        public double? Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [JsonProperty("unit")]
        public string Unit
        {
            get { return _unit; }
            set { _unit = value;}
        }

        [JsonProperty("min")]
        public double? Min
        {
            get { return _minValue; }
            set { _minValue = value; }
        }

        [JsonProperty("max")]
        public double? Max
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        /// <summary>
        /// These two have no JsonProperty attribute, so they serialize under their PascalCase
        /// property names.
        /// </summary>
        public string MeasuringPoint
        {
            get { return _measuringPoint; }
            set { _measuringPoint = value; }
        }

        /// <summary>
        /// Matching is exact, so "10:00" and "10:00:00" count as different timestamps.
        /// </summary>
        public string Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
        #endregion

    }
}
