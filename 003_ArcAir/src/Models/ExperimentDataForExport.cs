/*
 * Bundles, as plain auto-properties with no defaults, an Experiment with its sensor data, tab
 * index, version, user mode, sensor-kind flags, events, sensors and start extra data, so every
 * list and object starts null.
 */
using Arc.Communication.Common.Data;
using System.Collections.Generic;

namespace ArcAir.Models
{
    public class ExperimentDataForExport
    {
        #region Properties

        public Experiment Experiment { get; set; }

        public List<ExperimentSensorData> ExperimentDataList { get; set; }

        public int TabIndex { get; set; }

        public string SoftwareVersion { get; set; }

        public string UserMode { get; set; }

        /// <summary>
        /// The three sensor-kind flags are independent bools; nothing here stops more than one from
        /// being true or all from being false.
        /// </summary>
        public bool IsWeldetixSensor { get; set; }

        public bool IsDencyteeSensor { get; set; }
        
        public bool IsGlucoseSensor { get; set; }

        public string Pmc1Name { get; set; }

        public List<Event> Events { get; set; }

        // Sensor device data
        public WeldetixData WeldetixData { get; set; }

        public List<Sensor> Sensors { get; set; }

        public List<ExperimentStartExtraData> ExperimentStartExtraData { get; set; }
        #endregion
    }
}
