using System;
using System.Collections.Generic;
using System.Configuration;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Inputs;
using Newtonsoft.Json;

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// Records the register traffic of connected sensors as JSON files that CefSensorSimulator reads back
    /// (one file per measuring point). Off unless the appSetting SENSOR_RECORDING_DIRECTORY names a folder.
    /// </summary>
    internal class CefSensorRecorder
    {
        private static readonly Lazy<CefSensorRecorder> instance = new Lazy<CefSensorRecorder>(() => new CefSensorRecorder());
        private readonly Simulation.CefSensorSimulator simulator;
        private readonly HashSet<string> recordedSensors = new HashSet<string>();
        private readonly object recordLock = new object();

        private CefSensorRecorder()
        {
            string directory = ConfigurationManager.AppSettings["SENSOR_RECORDING_DIRECTORY"];
            if (!string.IsNullOrEmpty(directory))
            {
                simulator = new Simulation.CefSensorSimulator(new Simulation.Configuration { Directory = directory });
            }
        }

        public static CefSensorRecorder Instance => instance.Value;

        public void StartRecord(SensorScanData sensor)
        {
            if (simulator == null)
            {
                return;
            }

            lock (recordLock)
            {
                recordedSensors.Add(sensor.RawSerialNumber);
            }
        }

        public void StopRecord(SensorScanData sensor)
        {
            lock (recordLock)
            {
                recordedSensors.Remove(sensor.RawSerialNumber);
            }
        }

        /// <summary>
        /// Only sensors between StartRecord and StopRecord are recorded; a sensor the page sent in a form
        /// that could not be read arrives as null and is skipped.
        /// </summary>
        public void RecordData(SensorScanData sensor, int regAddr, string encodedContent, int error, RecordDataType type)
        {
            if (simulator == null || sensor == null)
            {
                return;
            }

            lock (recordLock)
            {
                if (!recordedSensors.Contains(sensor.RawSerialNumber))
                {
                    return;
                }

                simulator.RecordData(JsonConvert.SerializeObject(new
                {
                    pmc1Name = sensor.MeasuringPoint,
                    singleUseIdentification = sensor.RawSerialNumber,
                    regAddr,
                    encodedContent,
                    error,
                    type = type.ToString()
                }));
            }
        }
    }
}
