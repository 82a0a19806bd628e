namespace ArcAir.Models
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// Represents data collected during an experiment and related sensor readings.
    /// </summary>
    public class ExperimentSensorData
    {
        /// <summary>
        /// Gets or sets the unique identifier for the sensor data record.
        /// </summary>
        /// <value>
        /// An integer representing the unique identifier of the sensor data record.
        /// </value>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the timestamp associated with the event.
        /// </summary>
        /// <value>
        /// A string representing the timestamp.
        /// </value>
        public string Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the experiment.
        /// </summary>
        /// <value>
        /// A <see cref="Guid"/> representing the unique identifier of the experiment.
        /// </value>
        public Guid ExperimentId { get; set; }

        /// <summary>
        /// Gets or sets the collection of events associated with the experiment.
        /// </summary>
        public List<Event> Events { get; set; }
        /// <summary>
        /// Gets or sets the unique identifier for the data set.
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// Gets or sets the name of the PMC1.
        /// </summary>
        public string Pmc1Name { get; set; }
        /// <summary>
        /// Gets or sets the value of PMC1 measurement.
        /// </summary>
        public double? Pmc1Value { get; set; }
        /// <summary>
        /// Gets or sets the unit of measurement for PMC1.
        /// </summary>
        public string Pmc1Unit { get; set; }
        /// <summary>
        /// Gets or sets the note text associated with the measurement.
        /// </summary>
        /// <remarks>
        /// This property is nullable. A <c>null</c> value indicates that no note is available.
        /// </remarks>
        public string Note { get; set; }
        /// <summary>
        /// Gets or sets the conductivity value associated with the sensor data.
        /// </summary>
        /// <remarks>
        /// A <see cref="Nullable{Double}"/> value is used to allow the absence of data (<c>null</c>) in case no valid
        /// conductivity value has been measured or recorded.
        /// </remarks>
        public double? CondValue { get; set; }
        /// <summary>
        /// Gets or sets the unit of measurement for the conductivity value.
        /// </summary>
        public string CondUnit { get; set; }
        /// <summary>
        /// Gets or sets a comment associated with the conductivity measurement.
        /// </summary>
        public string CondComment { get; set; }
        /// <summary>
        /// Gets or sets the temperature value recorded by the sensor.
        /// </summary>
        /// <remarks>
        /// The temperature value is represented as a nullable double. A null value indicates
        /// that the temperature data is not available or has not been recorded.
        /// </remarks>
        public double? TemperatureValue { get; set; }
        /// <summary>
        /// Gets or sets the unit of measurement for the temperature value.
        /// </summary>
        public string TemperatureUnit { get; set; }
        /// <summary>
        /// Gets or sets the status of the sensor.
        /// </summary>
        public string SensorStatus { get; set; }
        /// <summary>
        /// Gets or sets the data collected from the first Weldetix sensor.
        /// </summary>
        public Arc.Communication.Common.Data.WeldetixData WeldetixDataSensor1 { get; set; }
        /// <summary>
        /// Gets or sets the note related to temperature measurements.
        /// </summary>
        /// <remarks>
        /// This property allows storing additional information or comments associated with temperature data.
        /// If no note is available, the value may be <c>null</c>.
        /// </remarks>
        public string NoteTemperature { get; set; }
    }
}
