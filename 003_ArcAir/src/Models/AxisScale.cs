using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace ArcAir.Models
{
    /// <summary>
    /// Class <c>AxisScale</c> models the axis values.
    /// </summary>
    public class AxisScale
    {
        /// <summary>
        /// Unique id of the measurement.
        /// </summary>
        [JsonPropertyAttribute("experimentId")]
        public Guid ExperimentId { get; set; }

        /// <summary>
        /// The position of the measurement.
        /// </summary>
        [JsonPropertyAttribute("measuringPoint")]
        public string MeasuringPoint { get; set; }

        /// <summary>
        /// Unique ID of the Scale.
        /// </summary>
        [JsonPropertyAttribute("guid")]
        public string Guid { get; set; }

        /// <summary>
        /// Start value of the axis.
        /// </summary>
        [JsonPropertyAttribute("scaleStart")]
        public float ScaleStart { get; set; }

        /// <summary>
        /// End value of the axis.
        /// </summary>
        [JsonPropertyAttribute("scaleEnd")]
        public float ScaleEnd { get; set; }

        /// <summary>
        /// Type of the Axis.
        /// </summary>
        [JsonPropertyAttribute("axisType")]
        public AxisType AxisType { get; set; }

        /// <summary>
        /// True if this axis is on time x axis
        /// </summary>
        [JsonPropertyAttribute("isTimeAxis")]
        public bool IsTimeAxis { get; set; }
    }
}
