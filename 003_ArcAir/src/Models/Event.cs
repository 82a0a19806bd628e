/*
 * Describes one event within an experiment as read from JSON: its time, name, numeric value,
 * measuring point and a guid kept as a string.
 */
using Newtonsoft.Json;
using System;

namespace ArcAir.Models
{
    /// <summary>
    /// Ein Event bei einem Experiment
    /// </summary>
    public class Event
    {
        private DateTime eventTime;
        private string eventName;
        private double eventValue;
        private string measuringPoint;
        private string guid;
        private string experimentDataTimestamp;
        private string experimentId;


        #region Konstruktoren

        #endregion


        #region Properties

        [JsonProperty("eventTime")]
        public DateTime EventTime { get => eventTime; set => eventTime = value; }

        [JsonProperty("eventName")]
        public string EventName { get => eventName; set => eventName = value; }

        [JsonProperty("eventValue")]
        public double EventValue { get => eventValue; set => eventValue = value; }

        [JsonProperty("measuringPoint")]
        public string MeasuringPoint { get => measuringPoint; set => measuringPoint = value; }

        [JsonProperty("guid")]
        public string Guid { get => guid; set => guid = value; }

        /// <summary>
        /// The JSON key "timeStamp" feeds a property named ExperimentDataTimestamp, and the value
        /// stays a raw string rather than a DateTime, so no date parsing happens here.
        /// </summary>
        [JsonProperty("timeStamp")]
        public string ExperimentDataTimestamp { get => experimentDataTimestamp; set => experimentDataTimestamp = value; }

        /// <summary>
        /// Has no JsonProperty attribute, so its JSON name comes from the property name and the
        /// serializer settings rather than a fixed key.
        /// </summary>
        public string ExperimentId { get => experimentId; set => experimentId = value; }

        #endregion


        #region Methoden


        #endregion
    }
}
