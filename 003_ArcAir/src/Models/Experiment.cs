/*
 * Holds an experiment's setup and state in memory: identity, batch name, sampling time,
 * temperature sensor, start date, scaling and export settings, and the sensors used together with
 * their order. It carries no JsonProperty attributes, so any JSON names come from the property
 * names and the serializer settings. No constructor runs, so both lists start out null and both
 * scale bounds start unset.
 */
using System;
using System.Collections.Generic;

namespace ArcAir.Models
{
    public class Experiment
    {
        /// <summary>
        /// Typed as System.Guid rather than a string, so text input must be parsed into a Guid
        /// before it is assigned.
        /// </summary>
        private Guid id; 
        private string name;
        private string batchName;
        private int samplingTime;
        private string temperatureSensor;
        private DateTime startDate;
        private bool autoScale;
        private bool active;
        private string exportPath;
        private List<SensorPosition> sensorOrder;
        private List<Sensor> sensors; 
        private int sortOrder;
        private bool dataLogin;
        private string comment;
        /// <summary>
        /// Nullable, so a missing value is null and stays distinct from 0; ScaleEndX behaves the
        /// same way.
        /// </summary>
        private float? scaleStartX;
        private float? scaleEndX;

        #region Konstruktoren

        #endregion


        #region Properties

        public Guid Id { get => id; set => id = value; }

        public string Name { get => name; set => name = value; }

        public string BatchName { get => batchName; set => batchName = value; }

        public int SamplingTime { get => samplingTime; set => samplingTime = value; }

        public string TemperatureSensor { get => temperatureSensor; set => temperatureSensor = value; }

        public DateTime StartDate { get => startDate; set => startDate = value; }

        public bool AutoScale { get => autoScale; set => autoScale = value; }

        public bool Active { get => active; set => active = value; }

        public string ExportPath { get => exportPath; set => exportPath = value; }

        public List<SensorPosition> SensorOrder { get => sensorOrder; set => sensorOrder = value; }

        public List<Sensor> Sensors { get => sensors; set => sensors = value; }

        public int SortOrder { get => sortOrder; set => sortOrder = value; }

        public bool DataLogin { get => dataLogin; set => dataLogin = value; }

        public string Comment { get => comment; set => comment = value; }

        public float? ScaleStartX { get => scaleStartX; set => scaleStartX = value; }

        public float? ScaleEndX { get => scaleEndX; set => scaleEndX = value; }

        #endregion
    }
}
