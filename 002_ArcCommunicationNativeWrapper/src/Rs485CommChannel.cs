/*
 * Drives an RS-485 link through the native communication library: scanning for sensors, checking
 * whether a known sensor still answers, reading records, and validating or updating sensor and
 * wireless adapter firmware. Each bus operation is wrapped in a functor and run through
 * ArcComLibCall with a config that names the scan mode and a result code. Small context objects
 * carry state into and out of those functors. When the scan mode is automatic, the channel steps
 * through the valid scan modes in a fixed cycle until one finds a sensor, then runs the real
 * operation with that mode marked non-automatic. A timestamp of the last answer from any sensor
 * lets connection checks pass without a register read when the scheduler's condition on its age
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Arc.Common;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Constants;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using ArcComLibDotNet;
using static Arc.Communication.NativeWrapper.ComPortBasedCommunicationChannel;

namespace Arc.Communication.NativeWrapper
{
    public partial class Rs485CommChannel : ComPortBasedCommunicationChannel, IRs485CommChannel, IWirelessAdapterFirmwareUpdater, ISensorFirmwareUpdater
    {
        private readonly ArcComLibDotNet.RS485Communication m_rs485Communication;
        /// <summary>
        /// Emptied when communication closes. While this map or m_unusedIDs holds entries,
        /// ScanSensors uses the plain scan rather than the automatic one.
        /// </summary>
        private readonly Dictionary<uint /*gID*/, int /*scanIndex*/> m_deviceIDToScanIndex = new Dictionary<uint, int >(32);
        private IList<uint /*gID*/> m_unusedIDs = new List<uint>(32);
        private readonly int m_numberOfAddressToScan = 2;
        /// <summary>
        /// MinValue makes the first elapsed time very large, so the first connection check depends
        /// on the scheduler condition or a register read.
        /// </summary>
        private DateTime m_lastSuccessfulDetectionTime = DateTime.MinValue;
        private readonly CommunicationType m_commType;

        public Rs485CommChannel(CommunicationType commType, ISchedulerManager schedulerManager, ILoggingFactory loggingFactory) :
            this(new ArcComLibDotNet.RS485Communication(), commType, schedulerManager, loggingFactory)
        {

        }

        public Rs485CommChannel(CommunicationType commType, ISchedulerManager schedulerManager, ILoggingFactory loggingFactory, bool checkAdvancedDongle) :
            this(new ArcComLibDotNet.RS485Communication(), commType, schedulerManager, loggingFactory)
        {
            // Set after the shared constructor has run; the protected constructor leaves this flag
            // untouched.
            _checkAdvancedDongle = checkAdvancedDongle;
        }
        /// <summary>
        /// Takes the library object directly, so a caller can supply its own RS485Communication;
        /// the public constructors each create a new one.
        /// </summary>
        protected Rs485CommChannel(ArcComLibDotNet.RS485Communication communication, CommunicationType commType, ISchedulerManager schedulerManager, ILoggingFactory loggingFactory) : 
            base(schedulerManager)
        {
            Logger = loggingFactory.GetLoggingAdapter(GetType());

            m_commType = commType;
            m_rs485Communication = communication;
        }

        protected override AbstractCommunication GetCommunication()
        {
            return m_rs485Communication;
        }

        public override CommunicationType GetCommunicationType()
        {
            return m_commType;
        }

        public override void CloseCommunication()
        {
            base.CloseCommunication();

            // Scan index state is tied to an open link, so it is dropped here. If m_unusedIDs is
            // also empty, the next ScanSensors call can take the automatic path again.
            m_deviceIDToScanIndex.Clear();
        }

        /// <summary>
        /// Tuple:
        /// Item 1 - result
        /// Item 2 - list of sensors
        /// This function checks in which address sensors are connected.
        /// </summary>
        public override Tuple<int, List<SensorScanData>> ScanSensors()
        {
            System.Diagnostics.Stopwatch sw = null;
            try
            {
                if (Logger.IsDevicesScanPerformanceLoggingEnabled())
                {
                    sw = System.Diagnostics.Stopwatch.StartNew();
                }
                CheckAdvancedVersion();                
                // A channel without a port has nothing to scan; it must not fail the whole scan.
                if (ComPort < 0)
                {
                    return new Tuple<int, List<SensorScanData>>(0, new List<SensorScanData>());
                }
                var scanMode = GetScanMode();

                int result;
                List<SensorScanData> sensors;
                // The automatic search runs only before any device has been mapped; once IDs are
                // tracked, the current mode is reused.
                if (scanMode.Automatic && m_deviceIDToScanIndex.Count == 0 && m_unusedIDs.Count == 0)
                {
                    result = ScanSensorsInternalAutomaticScanMode(scanMode, out sensors);
                }
                else
                {
                    result = ScanSensorsInternal(out sensors);
                }

                return new Tuple<int, List<SensorScanData>>(result, sensors);
            }
            finally
            {
                if (Logger.IsDevicesScanPerformanceLoggingEnabled())
                {
                    sw?.Stop();
                    Logger.Debug("(PERF) ScanSensors::Elapsed(ms)=" + sw?.Elapsed.TotalMilliseconds + "");
                }
            }
        }

        /// <summary>
        /// Scans and tries to find sensors using the given protocol.
        /// </summary>
        private int ScanSensorsInternalAutomaticScanMode(SensorScanMode scanMode, out List<SensorScanData> sensorsData)
        {
            var context = new SensorScanAllContext
            {
                owner = this,
                sensors = new List<SensorScanData>(),
                scanCompleted = false
            };
            ArcComLibFunc functor = context.RunSensorScanAll;

            ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.SensorScanConfig(GetScanMode());
            var result = ArcComLibCall(arcComLibCallConfig, functor, out _);

            sensorsData = context.sensors;

            // A successful call that found no sensors and did not report completion advances to
            // the next scan mode, so the following ScanSensors call tries that mode. The result
            // then becomes SetScanMode's return value, and the sensors list stays empty.
            if (result == 0 && context.sensors.Count == 0 && !context.scanCompleted)
            {
                result = SetScanMode(GetNextScanMode(scanMode));
            }
            
            return result;
        }

        /// <summary>
        /// in case of no active communication, we will try the same function with other baud rates.
        /// </summary>
        public static SensorScanMode GetNextScanMode(SensorScanMode scanMode)
        {
            // Steps cyclically through the valid modes. Example: with four modes, index 3 wraps to
            // 0. A mode that is not in the list gives IndexOf -1, so the first mode is returned.
            var allScanModes = SensorScanMode.GetAllValidScanModes(true);
            int indexOfCurrentScanMode = allScanModes.IndexOf(scanMode);

            int indexOfNextScanMode = indexOfCurrentScanMode + 1;
            if (indexOfNextScanMode >= allScanModes.Count)
            {
                indexOfNextScanMode = 0;
            }
            return allScanModes[indexOfNextScanMode];
        }

        /// <summary>
        /// Adds every device id from 1 to 32 to the list of unused ids.
        /// </summary>
        private void FillUnusedIDs()
        {
            // Adds only the IDs that are missing, so repeated calls keep at most one entry per ID
            // and never reorder existing ones.
            for (uint deviceID = 1; deviceID <= 32; ++deviceID)
            { 
                if (!m_unusedIDs.Contains(deviceID))
                {
                    m_unusedIDs.Add(deviceID);
                }
            }
        }

        /// <summary>
        /// Scans sensors using the current scan mode.
        /// </summary>
        private int ScanSensorsInternal(out List<SensorScanData> sensorsData)
        {
            var context = new SensorScanContext
            {
                owner = this,
                sensors = new List<SensorScanData>()
            };
            ArcComLibFunc functor = context.RunSensorScan;
            ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.SensorScanConfig(GetScanMode());
            var result = ArcComLibCall(arcComLibCallConfig, functor, out _);

            sensorsData = context.sensors;
            return result;
        }

        /// <summary>
        /// Move ID that has been worked with
        /// </summary>
        private uint ReorderID(uint id)
        {
            // Maps any id onto 1..32 by taking (id-1) mod 32 and adding 1. Examples: 5 stays 5 and
            // 33 becomes 1. 0 underflows to uint.MaxValue, whose low five bits are 31, giving 32.
            return (((--id) & 31) + 1);
        }

        protected override Tuple<int, List<SensorScanData>> FullScanSensors(SensorScanMode scanMode, bool leaveComPortOpen, CommunicationBecameAvailable communicationBecameAvailableCallback = null)
        {
            if (ComPort < 0)
            {
                return new Tuple<int, List<SensorScanData>>(0, new List<SensorScanData>());
            }
            // A fixed mode is passed to the base scan as given.
            if (!scanMode.Automatic)
            {
                return base.FullScanSensors(scanMode, leaveComPortOpen, communicationBecameAvailableCallback);
            }
            
            var result = FullScanSensorsAutomaticScanMode(out SensorScanMode foundScanMode);
            // A failed search returns its code with an empty list. A search that found no mode but
            // returned zero yields success with no sensors.
            if (result != 0 || foundScanMode == null)
            {
                return new Tuple<int, List<SensorScanData>>(result, new List<SensorScanData>());
            }

            return base.FullScanSensors(foundScanMode, leaveComPortOpen, communicationBecameAvailableCallback);
        }

        /// <summary>
        /// returns the scanmode that was able to detect sensors
        /// </summary>
        private int FullScanSensorsAutomaticScanMode(out SensorScanMode foundScanMode)
        {            
            // state.modeFound is checked after each ScanForMode call; only a true value ends the
            // search with a mode.
            var state = new AutoScanState { owner = this };
            var originalScanMode = SensorScanMode.GetAutomaticScanMode();
            // The search starts with the automatic mode itself and stops once stepping wraps back
            // to a mode equal to it.
            var nextScanMode = originalScanMode.Clone();
            int result = 0;
            state.modeFound = false;
            do
            {
                ArcComLibFunc functor = state.ScanForMode;
                ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.SensorScanConfig(nextScanMode);
                result = ArcComLibCall(arcComLibCallConfig, functor, out _);

                // Advancing only when nothing was found leaves nextScanMode pointing at the mode
                // that succeeded.
                if (!state.modeFound)
                {
                    nextScanMode = GetNextScanMode(nextScanMode);
                }
            } while (result == 0 && !state.modeFound && !originalScanMode.Equals(nextScanMode));

            if (result == 0 && state.modeFound)
            {
                foundScanMode = nextScanMode;
                // The returned mode is marked non-automatic, so callers run it directly instead of
                // searching again.
                foundScanMode.Automatic = false;
            }
            else
            {
                foundScanMode = null;
            }

            return result;
        }

        protected override bool IsStillConnected(SensorScanData sensor)
        {
            var context = new ConnectionCheckContext
            {
                owner = this,
                elapsedMs = (DateTime.UtcNow - m_lastSuccessfulDetectionTime).TotalMilliseconds
            };
            // When the scheduler's condition on elapsed time holds, the sensor counts as connected
            // without any bus traffic.
            if (SchedulerManager.GetScheduler(SchedulerType.CommunicationChannelCommunicationQueue).CheckCondition(context.IsCommunicationActive))
            {
                return true;
            }

            // Otherwise a single register read decides. Success refreshes the timestamp, so later
            // checks can skip the read.
            var dummyResult = ReadDummyRegister(sensor);
            if (dummyResult == 0)
            {
                m_lastSuccessfulDetectionTime = DateTime.UtcNow;
                return true;
            }
            return false;
        }
        
        protected override void ResponseReceivedFromSensor(SensorScanData sensor)
        {
            base.ResponseReceivedFromSensor(sensor);

            // Any answer from a sensor refreshes the shared timestamp that IsStillConnected
            // measures from.
            m_lastSuccessfulDetectionTime = DateTime.UtcNow;
        }
       
        protected override bool ResetOperatorLevelOnDisconnected()
        {
            return true;
        }

        /// <summary>
        /// <Item1>communication result</Item1>
        /// <Item2>record data</Item2>
        /// </summary>
        public override async Task<Tuple<int, byte []>> ReadRecordData(SensorScanData sensor)
        {
            var context = new ReadRecordDataContext { owner = this, sensor = sensor };
            // The read runs on the thread pool, so the awaiting caller is not blocked by the bus
            // transfer.
            return await Task.Run(() => context.ReadRecord());
        }


        public int ValidateSensorFwFile(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd)
        {
            var sensorProperties = ConvertSensorScanDataToProperties(sensor);
            // An operator level that cannot be converted stops here with its error code, before
            // any scan.
            var convertedOpLevelResult = OperatorLevelUtils.ConvertOpLevel(opLevel, out string convertedOpLevel);
            if (convertedOpLevelResult != 0)
                return convertedOpLevelResult;

            int result;
            SensorScanMode scanModeToUpdate;
            if (scanMode.Automatic)
            {
                result = FullScanSensorsAutomaticScanMode(out scanModeToUpdate);
                // A zero result with no mode means nothing answered in any mode. It is reported as
                // 106, so the validation call is skipped.
                if (result == 0 && scanModeToUpdate == null)
                {
                    result = 106;
                }
            }
            else
            {
                // A fixed mode is used as given, with no search.
                scanModeToUpdate = scanMode.Clone();
                result = 0;
            }
            if (result == 0)
            {
                // The functor only validates the file against the sensor's properties and asks for
                // the port to be closed afterwards; it returns no result object.
                ArcComLibFunc functor = (out bool leaveComPortOpen, out object resultObj) =>
                {
                    leaveComPortOpen = false;
                    resultObj = null;

                    return m_rs485Communication.ValidateSensorFwFile(sensorProperties, path, convertedOpLevel, opLevelPwd);
                };
                ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.NoConnection(scanModeToUpdate, 145);
                result = ArcComLibCall(arcComLibCallConfig, functor, out _);
            }              

            return result;
        }

        public SensorFirmwareUpdateResult UpdateSensorFw(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd, ProgressCallback progressCallback)
        {
            var sensorProperties = ConvertSensorScanDataToProperties(sensor);
            var convertedOpLevelResult = OperatorLevelUtils.ConvertOpLevel(opLevel, out string convertedOpLevel);
            if (convertedOpLevelResult != 0)
                return new SensorFirmwareUpdateResult(convertedOpLevelResult);

            int result;
            SensorScanMode scanModeToUpdate;
            if (scanMode.Automatic)
            {
                result = FullScanSensorsAutomaticScanMode(out scanModeToUpdate);
                if (result == 0 && scanModeToUpdate == null)
                {
                    result = 106; // device not found in any protocol or baud rate
                }
            }
            else
            {
                scanModeToUpdate = scanMode.Clone();
                result = 0;
            }
            if (result == 0)
            {
                ArcComLibFunc functor = (out bool leaveComPortOpen, out object resultObj) =>
                {
                    leaveComPortOpen = false;
                    string oldVersion = string.Empty;
                    string newVersion = string.Empty;
                    // The version strings start empty and are filled by the library through ref;
                    // they travel back in the result object.
                    int updateResult = m_rs485Communication.UpdateSensor(sensorProperties, path, convertedOpLevel, opLevelPwd, ref oldVersion, ref newVersion, GetInternalCallback(progressCallback));
                    resultObj = new SensorFirmwareUpdateResult(updateResult, oldVersion, newVersion);

                    return updateResult;
                };
                ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.NoConnection(scanModeToUpdate, 145);

                int functorResult = ArcComLibCall(arcComLibCallConfig, functor, out object functorResultObj);
                // A null result object means the functor's SensorFirmwareUpdateResult did not come
                // back, so only the call's code is returned.
                if (functorResultObj == null)
                {
                    return new SensorFirmwareUpdateResult(functorResult);
                }
                return (SensorFirmwareUpdateResult)functorResultObj;
            }
            return new SensorFirmwareUpdateResult(result);
        }

        private int FullScanSensorsAutomaticScanMode(SensorScanMode scanMode, SensorScanData sensor)
        {
            // Only Modbus addresses 1 through 32 are accepted; any other address fails with 106
            // before the bus is touched.
            if (sensor.ModbusAddress < 1 || sensor.ModbusAddress > 32)
            {
                return 106; // device not found in any protocol or baud rate
            }
            
            var sensorProperties = ConvertSensorScanDataToProperties(sensor);
            bool sensorFound = false;
            ArcComLibFunc functor = (out bool leaveComPortOpen, out object resultObj) =>
            {
                resultObj = null;
                leaveComPortOpen = false;
                int getSensorResult = m_rs485Communication.GetSensor(ref sensorProperties);
                sensorFound = getSensorResult == 0;
                // The functor always reports success, so a missing sensor does not fail the call
                // itself. sensorFound, captured by the closure, carries the outcome and is turned
                // into 106 below.
                return 0;
            };
            ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.NoConnection(scanMode, 106);
            var result = ArcComLibCall(arcComLibCallConfig, functor, out _);

            if (result == 0 && !sensorFound)
            {
                result = 106; // device not found in any protocol or baud rate
            }
            return result;
        }

        public int ValidateWirelessAdapterFwFile(SensorScanMode scanMode, SensorScanData sensor, string path)
        {
            int result = 0;
            SensorScanMode scanModeToUpdate;
            // In automatic mode the sensor must also answer at its own address in the found mode;
            // a fixed mode skips both the search and this check.
            if (scanMode.Automatic)
            {
                result = FullScanSensorsAutomaticScanMode(out scanModeToUpdate);
                if (result == 0 && scanModeToUpdate == null)
                {
                    result = 106;  // device not found in any protocol or baud rate
                }
                if (result == 0)
                {
                    result = FullScanSensorsAutomaticScanMode(scanModeToUpdate, sensor);
                }
            }
            else
            {
                scanModeToUpdate = scanMode.Clone();
            }
            if (result == 0)
            {
                ArcComLibFunc functor = (out bool leaveComPortOpen, out object resultObj) =>
                {
                    resultObj = null;
                    leaveComPortOpen = false;
                    // Validation targets the SDS_011 adapter type regardless of which sensor was
                    // passed in.
                    return m_rs485Communication.ValidateWirelessAdapterFwFile(AbstractCommunication.EArcWiType.SDS_011, path);
                };
                ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.NoConnection(scanModeToUpdate, 145);

                result = ArcComLibCall(arcComLibCallConfig, functor, out _);
            }


            return result;
        }

        public int UpdateWirelessAdapterFw(SensorScanMode scanMode, SensorScanData sensor, string path, ProgressCallback progressCallback)
        {
            int result = 0;
            SensorScanMode scanModeToUpdate;
            if (scanMode.Automatic)
            {
                // Runs the same search and sensor check as ValidateWirelessAdapterFwFile before
                // any firmware is written.
                result = FullScanSensorsAutomaticScanMode(out scanModeToUpdate);
                if (result == 0 && scanModeToUpdate == null)
                {
                    result = 106; // device not found in any protocol or baud rate
                }
                if (result == 0)
                {
                    result = FullScanSensorsAutomaticScanMode(scanModeToUpdate, sensor);
                }
            }
            else
            {
                scanModeToUpdate = scanMode.Clone();
            }
            if (result == 0)
            {
                ArcComLibFunc functor = (out bool leaveComPortOpen, out object resultObj) =>
                {
                    resultObj = null;
                    leaveComPortOpen = false;
                    // Progress is forwarded through GetInternalCallback, so the caller's callback
                    // receives the library's progress reports.
                    return m_rs485Communication.UpdateWirelessAdapter(AbstractCommunication.EArcWiType.SDS_011, path, GetInternalCallback(progressCallback));
                };
                ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.NoConnection(scanModeToUpdate, 145);

                result = ArcComLibCall(arcComLibCallConfig, functor, out _);
            }

            return result;
        }

        public bool HasArcWiPivotConnected(SensorScanData sensor)
        {
            // Uses the channel's current mode as is, with no automatic search.
            ArcComLibCallConfig arcComLibCallConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 
                145, 119);

            var sensorProperties = ConvertSensorScanDataToProperties(sensor);

            ArcComLibFunc functor = (out bool leaveComPortOpen, out object rtn) =>
            {

                rtn = null;
                // The function asks to keep the port open; only a successful connect, read and
                // disconnect makes this return true.
                leaveComPortOpen = true;

                int result = m_rs485Communication.ConnectToSensor(sensorProperties);

                if (result == ComRs485LibErrors.SUCCESS)
                {
                    // The read at 46522 with length 2 only has to succeed; the returned bytes are
                    // not examined.
                    result = m_rs485Communication.ReadFromSensor(sensorProperties, 46522, 2, out byte[] bytes);
                    if (result == ComRs485LibErrors.SUCCESS)
                    {
                        result = m_rs485Communication.DisconnectFromSensor(sensorProperties);
                    }
                    else
                    {
                        // After a failed read the link is still closed, but the read's error is
                        // what gets returned.
                        m_rs485Communication.DisconnectFromSensor(sensorProperties);
                    }
                }
                return result;
            };
            
            int callRes = ArcComLibCall(arcComLibCallConfig, functor, out _);
            
            // True only when the whole connect, read and disconnect sequence returned zero through
            // the library call.
            return callRes == 0;

        }

        private sealed partial class AutoScanState
        {
            public Rs485CommChannel owner;
            /// <summary>
            /// Read by FullScanSensorsAutomaticScanMode after each call to decide whether to stop
            /// searching.
            /// </summary>
            public bool modeFound;
        }

        private sealed partial class SensorScanContext
        {
            public Rs485CommChannel owner;
            public List<SensorScanData> sensors;
        }

        private sealed partial class SensorScanAllContext
        {
            public Rs485CommChannel owner;
            /// <summary>
            /// Lets a scan that ended normally with no sensors keep the current mode instead of
            /// advancing to the next one.
            /// </summary>
            public bool scanCompleted;
            public List<SensorScanData> sensors;
        }

        private sealed partial class ConnectionCheckContext
        {
            public Rs485CommChannel owner;
            /// <summary>
            /// Fixed when the context is built, so the scheduler condition sees the age of the last
            /// answer at that moment.
            /// </summary>
            public double elapsedMs;
        }

        private sealed partial class ReadRecordDataContext
        {
            public Rs485CommChannel owner;
            public SensorScanData sensor;
        }

    }
}
