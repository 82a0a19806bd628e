using System;
using System.Collections.Generic;
using System.Linq;
using Arc.Communication.Common.Data;
using ArcComLibDotNet;

namespace Arc.Communication.NativeWrapper
{
    public partial class Rs485CommChannel
    {
        /// <summary>
        /// Asks for a sensor at a Modbus address on the open port. No answer is not an error: the
        /// sensor is then null.
        /// </summary>
        private int GetSensorAt(uint deviceID, out SensorScanData sensor)
        {
            var sensorProperties = new SensorProperties { modbusAddress = deviceID };
            var error = m_rs485Communication.GetSensor(ref sensorProperties);
            sensor = error == 0 ? ConvertSensorPropertiesToScanData(m_commType, sensorProperties) : null;
            return error == (int)Error.ArcApi_NoResponse ? 0 : error;
        }

        /// <summary>
        /// Automatic mode with no sensor known yet: all ids are probed in the current mode. When
        /// sensors answer, the mode is kept and later scans go on id by id.
        /// </summary>
        private sealed partial class SensorScanAllContext
        {
            public int RunSensorScanAll(out bool leaveComPortOpen, out object result)
            {
                result = null;
                leaveComPortOpen = false;
                owner.FillUnusedIDs();
                foreach (var deviceID in owner.m_unusedIDs.ToList())
                {
                    var error = owner.GetSensorAt(deviceID, out var sensor);
                    if (error != 0)
                    {
                        owner.m_unusedIDs.Clear();
                        return error;
                    }
                    if (sensor != null)
                    {
                        owner.m_deviceIDToScanIndex[deviceID] = owner.m_deviceIDToScanIndex.Count;
                        owner.m_unusedIDs.Remove(deviceID);
                        sensors.Add(sensor);
                    }
                }
                scanCompleted = sensors.Count > 0;
                if (!scanCompleted)
                {
                    owner.m_unusedIDs.Clear();
                }
                else
                {
                    owner.m_lastSuccessfulDetectionTime = DateTime.UtcNow;
                }
                // Without a sensor the port is closed, so the next mode can be set.
                leaveComPortOpen = scanCompleted;
                return 0;
            }
        }

        /// <summary>
        /// Scan in the current mode: the known sensors are asked again, and a few of the unused ids
        /// are probed per scan in turn. A known sensor that no longer answers goes back to the
        /// unused ids. In automatic mode, once no sensor is known, the next scan searches all modes
        /// again.
        /// </summary>
        private sealed partial class SensorScanContext
        {
            public int RunSensorScan(out bool leaveComPortOpen, out object result)
            {
                result = null;
                leaveComPortOpen = false;
                // Closing the port forgets the known sensors; their ids are probed first again.
                if (owner.m_deviceIDToScanIndex.Count == 0 && owner.m_unusedIDs.Count < 32)
                {
                    owner.m_unusedIDs.Clear();
                    owner.FillUnusedIDs();
                }
                foreach (var deviceID in owner.m_deviceIDToScanIndex.Keys.ToList())
                {
                    var error = owner.GetSensorAt(deviceID, out var sensor);
                    if (error != 0)
                    {
                        return error;
                    }
                    if (sensor != null)
                    {
                        sensors.Add(sensor);
                    }
                    else
                    {
                        owner.m_deviceIDToScanIndex.Remove(deviceID);
                        owner.m_unusedIDs.Add(deviceID);
                    }
                }
                for (var i = 0; i < owner.m_numberOfAddressToScan && owner.m_unusedIDs.Count > 0; i++)
                {
                    var deviceID = owner.m_unusedIDs[0];
                    var error = owner.GetSensorAt(deviceID, out var sensor);
                    if (error != 0)
                    {
                        return error;
                    }
                    owner.m_unusedIDs.RemoveAt(0);
                    if (sensor != null)
                    {
                        owner.m_deviceIDToScanIndex[deviceID] = owner.m_deviceIDToScanIndex.Count;
                        sensors.Add(sensor);
                    }
                    else
                    {
                        owner.m_unusedIDs.Add(deviceID);
                    }
                }
                if (sensors.Count > 0)
                {
                    owner.m_lastSuccessfulDetectionTime = DateTime.UtcNow;
                }
                else if (owner.GetScanMode().Automatic)
                {
                    owner.m_unusedIDs.Clear();
                }
                // A failed scan closes the port, so the channel may take another one.
                leaveComPortOpen = true;
                return 0;
            }
        }

        /// <summary>
        /// One step of the search for the mode that finds sensors: probes all ids in the mode the
        /// port was opened with.
        /// </summary>
        private sealed partial class AutoScanState
        {
            public int ScanForMode(out bool leaveComPortOpen, out object result)
            {
                result = null;
                leaveComPortOpen = false;
                for (uint deviceID = 1; deviceID <= 32 && !modeFound; ++deviceID)
                {
                    var error = owner.GetSensorAt(deviceID, out var sensor);
                    if (error != 0)
                    {
                        return error;
                    }
                    modeFound = sensor != null;
                }
                return 0;
            }
        }

        private sealed partial class ConnectionCheckContext
        {
            /// <summary>
            /// A sensor that answered within the watchdog interval counts as connected.
            /// </summary>
            public bool IsCommunicationActive()
            {
                return elapsedMs < ConnectTimerInterval;
            }
        }

        private sealed partial class ReadRecordDataContext
        {
            public Tuple<int, byte[]> ReadRecord()
            {
                var sensorProperties = owner.ConvertSensorScanDataToProperties(sensor);
                ArcComLibFunc functor = (out bool leaveComPortOpen, out object recordData) =>
                {
                    leaveComPortOpen = true;
                    var error = owner.m_rs485Communication.ReadRecordData(sensorProperties, out byte[] data);
                    recordData = data;
                    return error;
                };
                var config = ArcComLibCallConfig.ConnectionRequired(owner.GetScanMode(), sensor);
                var result = owner.ArcComLibCall(config, functor, out var record);
                return new Tuple<int, byte[]>(result, result == 0 ? record as byte[] : null);
            }
        }
    }
}
