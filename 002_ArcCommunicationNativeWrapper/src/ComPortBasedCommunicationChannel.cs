/*
 * Wraps a native COM-port library so that callers can choose a port and scan mode, scan for
 * broadcasting sensors, connect to and disconnect from one sensor, and read and write its
 * registers. Most port work goes through ArcComLibCall, which takes ArcComLibLock, checks the
 * rules in an ArcComLibCallConfig, opens the port with the requested scan mode when needed, runs a
 * delegate, and then decides whether to close or reopen the port. The shared state is ComPort,
 * CommunicationAvailable, ConnectedSensor and _scanMode, and port and mode are only changed while
 * the port is closed and no sensor is connected. A single-run scheduler calls OnTimeOut, which
 * checks the connected sensor and reschedules itself. Subclasses supply the communication object,
 * the communication type, the sensor scan and the liveness check.
 */
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Common;
using Arc.Common.Interfaces;
using Arc.Common.Licensing;
using ArcComLibDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ComPortProperties = Arc.Communication.Common.ComPortProperties;
using Measurement = Arc.Communication.Common.Data.Measurement;
using SensorType = Arc.Communication.Common.Data.SensorType;

namespace Arc.Communication.NativeWrapper
{
    public abstract partial class ComPortBasedCommunicationChannel : IComPortBasedCommunicationChannel, ICommunicationChannel,
        ICommunicationChannelNotifications, IBlePeripheralModeChannel
    {
        /// <summary>
        /// Guards calls into the native communication object and changes to the port-state fields;
        /// ArcComLibCall holds it across the whole open, run and close sequence, so two port
        /// operations never interleave there.
        /// </summary>
        protected readonly object ArcComLibLock = new object();
        /// <summary>
        /// -1 means no port chosen; OpenCommunication refuses any negative value, so nothing can
        /// open until SetComPort stores a port number.
        /// </summary>
        protected int ComPort = -1;
        /// <summary>
        /// True while the port is open; within this class it is only set under ArcComLibLock, by
        /// ArcComLibCall and CloseCommunication.
        /// </summary>
        protected bool CommunicationAvailable;
        /// <summary>
        /// The single sensor a connection is held with, or null; IsConnected tests it, and
        /// ConnectionRequired calls compare it with Equals against their target sensor.
        /// </summary>
        protected SensorScanData ConnectedSensor;
        /// <summary>
        /// Delay handed to Reschedule after each OnTimeOut check.
        /// </summary>
        protected const int ConnectTimerInterval = 6000;
        /// <summary>
        /// Lowest address of the register range that GetSensorRegisterCount recognizes.
        /// </summary>
        private static readonly uint SensorRegisterBaseAddress = 65600u;
        /// <summary>
        /// Current scan mode; it is only handed out as a clone and only replaced by a clone, so
        /// outside code cannot change it in place.
        /// </summary>
        private SensorScanMode _scanMode;
        protected ILoggingAdapter Logger;
        protected ISchedulerManager SchedulerManager;
        /// <summary>
        /// Enables the licensing query in CheckAdvancedVersion.
        /// </summary>
        protected bool _checkAdvancedDongle;
        /// <summary>
        /// Latches to true once the licensing check succeeds, after which CheckAdvancedVersion
        /// stops querying.
        /// </summary>
        protected bool _isAdvancedVersion;
        /// <summary>
        /// Registers the timeout handler on the shared single-run scheduler; nothing starts the
        /// timer here.
        /// </summary>
        protected ComPortBasedCommunicationChannel(ISchedulerManager schedulerManager)
        {
            // Runs before anything else so that _scanMode is set. Its return code is ignored, and
            // a FilterScanMode override runs here before the derived constructor body.
            SetScanMode(SensorScanMode.GetDefaultManualScanMode());
            SchedulerManager = schedulerManager;
            SchedulerManager.GetScheduler(SchedulerType.CommLibSingleRun).Run += OnTimeOut;
        }

        public abstract CommunicationType GetCommunicationType();

        /// <summary>
        /// Same as GetComPorts(true): only ports the native side reports as available.
        /// </summary>
        public IList<ComPortProperties> GetAvailComPorts()
        {
            return GetComPorts(true);
        }

        /// <summary>
        /// Copies each native port descriptor into a ComPortProperties while holding the lock; if
        /// no ports are found, the result is an empty list.
        /// </summary>
        public IList<ComPortProperties> GetComPorts(bool onlyAvailable)
        {
            var comPortPropsList = new List<ComPortProperties>();
            lock (ArcComLibLock)
            {
                var comPortList = GetCommunication().GetComPortList(onlyAvailable);
                foreach (var comPortProps in comPortList)
                {
                    var foundComPortProps = new ComPortProperties
                    {
                        FriendlyName = comPortProps.friendlyName,
                        ManufacturerName = comPortProps.manufacturerName,
                        ProductName = comPortProps.productName,
                        ComPortNumber = comPortProps.comPortNumber
                    };
                    comPortPropsList.Add(foundComPortProps);
                }
            }
            return comPortPropsList;
        }

        public int GetComPort()
        {
            return ComPort;
        }

        /// <summary>
        /// True only when no sensor is connected and the port is closed, which is exactly when
        /// SetComPort would accept a new value.
        /// </summary>
        public bool ShouldChangeComPort()
        {
            if (IsConnected())
            {
                return false;
            }
            lock (ArcComLibLock)
            {
                return !CommunicationAvailable;
            }
        }

        /// <summary>
        /// Returns without effect while the port is open or a sensor is connected, and the caller
        /// gets no indication of this.
        /// </summary>
        public void SetComPort(int newComPort)
        {
            // Same value: returns early without taking the lock.
            if (ComPort == newComPort)
            {
                return;
            }
            lock (ArcComLibLock)
            {
                if (CommunicationAvailable || IsConnected())
                {
                    return;
                }
                ComPort = newComPort;
            }
        }

        /// <summary>
        /// Returns a clone so that callers cannot change the stored mode.
        /// </summary>
        public Common.Data.SensorScanMode GetScanMode()
        {
            return _scanMode.Clone();
        }

        /// <summary>
        /// Hook for subclasses to adjust a mode. It is applied in SetScanMode and again to
        /// config.ScanMode in ArcComLibCall, so if filtering an already filtered mode changes it,
        /// every call sees a mode change and reopens the port.
        /// </summary>
        protected virtual Common.Data.SensorScanMode FilterScanMode(Common.Data.SensorScanMode scanMode)
        {
            return scanMode;
        }

        /// <summary>
        /// Returns 155 when the filtered mode is invalid, 0 when it equals the current mode, 156
        /// when the port is open or a sensor is connected, and 0 after storing a clone.
        /// </summary>
        public int SetScanMode(Common.Data.SensorScanMode scanMode)
        {
            scanMode = FilterScanMode(scanMode);
            if (!scanMode.IsValid())
            {
                return 155;
            }
            // Equal modes return success even while connected, because this check comes before the
            // lock.
            if (_scanMode != null && _scanMode.Equals(scanMode))
            {
                return 0;
            }
            lock (ArcComLibLock)
            {
                if (CommunicationAvailable || IsConnected())
                {
                    return 156;
                }
                _scanMode = scanMode.Clone();
            }
            return 0;
        }

        /// <summary>
        /// Opens with the stored _scanMode; ArcComLibCall uses this to restore the port after a
        /// call made in a different mode.
        /// </summary>
        protected bool OpenCommunication(AbstractCommunication communication)
        {
            return OpenCommunication(communication, _scanMode);
        }

        /// <summary>
        /// Baud rate, parity and stop bits come from the given mode; 200 and 800 are passed to
        /// OpenComPort unchanged. Success means the native call returned 0.
        /// </summary>
        protected bool OpenCommunication(AbstractCommunication communication, SensorScanMode scanMode)
        {
            var comPortSettings = new ComPortSettings
            {
                baudRate = scanMode.BaudRate,
                parity = scanMode.Parity,
                stopBits = scanMode.StopBits
            };
            // A port that has not been chosen fails here without calling into the native library.
            if (ComPort < 0)
            {
                return false;
            }
            return communication.OpenComPort(ComPort, 200, 800, comPortSettings) == 0;
        }

        public abstract Tuple<int, List<SensorScanData>> ScanSensors();
        protected abstract bool ResetOperatorLevelOnDisconnected();
        /// <summary>
        /// Called by OnTimeOut for each connected sensor; false leads to a disconnect.
        /// </summary>
        protected abstract bool IsStillConnected(SensorScanData sensor);

        /// <summary>
        /// Does nothing when the port is not open; otherwise it closes the port and clears the flag
        /// under the lock.
        /// </summary>
        public virtual void CloseCommunication()
        {
            lock (ArcComLibLock)
            {
                if (!CommunicationAvailable)
                {
                    return;
                }
                GetCommunication().CloseComPort();
                CommunicationAvailable = false;
            }
        }

        public Tuple<int, List<SensorScanData>> FullScanSensors(SensorScanMode scanMode)
        {
            return FullScanSensors(scanMode, false);
        }

        /// <summary>
        /// Scans through ArcComLibCall with SensorScanConfig, which ignores whether the port was
        /// open before. The port therefore stays open afterwards only if leaveComPortOpen is true
        /// and the mode matches _scanMode, or a sensor is connected. If a sensor is already
        /// connected, the config's error value for that case is 0, so the result is (0, empty list)
        /// and no scan runs.
        /// </summary>
        protected virtual Tuple<int, List<SensorScanData>> FullScanSensors(SensorScanMode scanMode,
            bool leaveComPortOpen, CommunicationBecameAvailable communicationBecameAvailableCallback = null)
        {
            var sensorList = new List<SensorScanData>();
            // Captures sensorList and leaveComPortOpen. It runs inside ArcComLibCall under
            // ArcComLibLock, and only after the port has opened.
            ArcComLibFunc arcComLibFunc = delegate (out bool leaveComPortOpenNew, out object result)
            {
                leaveComPortOpenNew = leaveComPortOpen;
                result = null;
                // The native list is converted with this subclass's communication type stamped on
                // every entry.
                var broadcastData = GetSensorBroadcastData(GetCommunication(), GetCommunicationType());
                sensorList = broadcastData.Item2;
                return broadcastData.Item1;
            };
            var config = ArcComLibCallConfig.SensorScanConfig(scanMode);
            return new Tuple<int, List<SensorScanData>>(ArcComLibCall(config, arcComLibFunc, out _,
                communicationBecameAvailableCallback), sensorList);
        }

        /// <summary>
        /// The native error code is passed through unchanged, and on a nonzero code the list is
        /// empty because no entries are converted.
        /// </summary>
        protected Tuple<int, List<SensorScanData>> GetSensorBroadcastData(AbstractCommunication communication,
            CommunicationType commType)
        {
            var sensorScanDataList = new List<SensorScanData>();
            var sensorPropsList = new List<SensorProperties>();
            var error = communication.GetSensorList(sensorPropsList);
            if (error == 0)
            {
                foreach (var sensorProperties in sensorPropsList)
                {
                    var scanData = ConvertSensorPropertiesToScanData(commType, sensorProperties);
                    sensorScanDataList.Add(scanData);
                }
            }
            return new Tuple<int, List<SensorScanData>>(error, sensorScanDataList);
        }

        /// <summary>
        /// Maps one native sensor record to SensorScanData, including each measurement (byte offset
        /// cast to int, type cast to MeasType) and the warning and error lists.
        /// </summary>
        protected SensorScanData ConvertSensorPropertiesToScanData(CommunicationType commType,
            SensorProperties sensorProperties)
        {
            var sensorBcData = new SensorScanData
            {
                CommunicationType = commType,
                RfAddress = sensorProperties.rfAddress,
                ModbusAddress = sensorProperties.modbusAddress,
                RawReferenceNumber = sensorProperties.rawReferenceNumber,
                RawSerialNumber = sensorProperties.rawSerialNumber,
                MeasuringPoint = sensorProperties.measuringPoint,
                PmcStatus = sensorProperties.pmcStatus,
                SensorType = sensorProperties.sensorType
            };
            sensorProperties.measurements.ForEach(meas =>
            {
                var measurement = new Measurement
                {
                    ByteOffset = (int) meas.byteOffset,
                    MeasType = (MeasType) meas.measType,
                    Quantity = meas.quantity,
                    Unit = meas.unit,
                    Value = meas.value,
                    BroadcastErrorCode = meas.errorAct,
                    BroadcastWarningCode = meas.warningAct
                };
                sensorBcData.Measurements.Add(measurement);
            });
            sensorProperties.warningAct.ForEach(warningAct => sensorBcData.WarningAct.Add(warningAct));
            sensorProperties.errorAct.ForEach(errorAct => sensorBcData.ErrorAct.Add(errorAct));
            return sensorBcData;
        }

        /// <summary>
        /// Inverse of ConvertSensorPropertiesToScanData, used to address a sensor in native read
        /// and write calls. Null or empty reference and serial numbers become string.Empty, and the
        /// lists are copied with ToList.
        /// </summary>
        protected SensorProperties ConvertSensorScanDataToProperties(SensorScanData sensorBroadcastData)
        {
            var arcComMeasurements = sensorBroadcastData.Measurements
                .Select(meas => new ArcComLibDotNet.Measurement
                {
                    byteOffset = (uint)meas.ByteOffset,
                    measType = (uint)meas.MeasType,
                    quantity = meas.Quantity,
                    unit = meas.Unit,
                    value = meas.Value,
                    errorAct = meas.BroadcastErrorCode,
                    warningAct = meas.BroadcastWarningCode
                })
                .ToList();
            var sensorProperties = new SensorProperties
            {
                measuringPoint = sensorBroadcastData.MeasuringPoint,
                modbusAddress = sensorBroadcastData.ModbusAddress,
                sensorType = sensorBroadcastData.SensorType,
                pmcStatus = sensorBroadcastData.PmcStatus,
                rfAddress = sensorBroadcastData.RfAddress,
                rawReferenceNumber = !string.IsNullOrEmpty(sensorBroadcastData.RawReferenceNumber) ? sensorBroadcastData.RawReferenceNumber : string.Empty,
                rawSerialNumber = !string.IsNullOrEmpty(sensorBroadcastData.RawSerialNumber) ? sensorBroadcastData.RawSerialNumber : string.Empty,
                measurements = arcComMeasurements,
                warningAct = sensorBroadcastData.WarningAct.ToList(),
                errorAct = sensorBroadcastData.ErrorAct.ToList()
            };
            return sensorProperties;
        }

        /// <summary>
        /// Runs on a thread-pool task. Only EASYLINE sensors are handled; any other type returns
        /// Error_UnknownSensorDevice without touching the port.
        /// </summary>
        public async Task<int> ConnectToSensor(SensorScanData sensor)
        {
            return await Task.Run(() =>
            {
                string sensorType = sensor.SensorType;
                int error;
                switch(sensorType)
                {
                    case SensorType.EASYLINE:
                        ProductionData productionData = null;
                        // Records the sensor as connected before any register access, because
                        // ReadRegister and WriteRegister use ConnectionRequired and would return
                        // 108 for a sensor that is not ConnectedSensor.
                        error = SetConnectedSensor(sensor, out var previousSensor, out var communicationAvailable);
                        if (error != 0)
                        {
                            return error;
                        }
                        // Radio sensors read register 9 first; the production-data read below runs
                        // only if that read succeeds and the RF address is high enough.
                        if (sensor.CommunicationType == CommunicationType.Radio)
                        {
                            error = ReadRegister(sensor, 9, 1).Result.Item1;
                            uint requiredMeasPoint = 1600;
                            // Folds the RfAddress bytes big-endian into a uint; for example, bytes
                            // {0x06, 0x40} give 0x0640 = 1600, which passes. Bytes beyond four
                            // shift out the high end.
                            if(error == 0 && sensor.RfAddress.Aggregate(0u, (value, b) => (value << 8) | b) >= requiredMeasPoint)
                            {
                                // MeasuringPoint must be non-null here, since Equals is called on
                                // it.
                                if(sensor.MeasuringPoint.Equals(string.Empty))
                                {
                                    error = ReadRegister(sensor, 10, 4).Result.Item1;
                                    error = ReadArcWiProductionData(ConvertSensorScanDataToProperties(sensor), 1600, out byte[] point);
                                    if(error == 0 && ConnectedSensor != null)
                                    {
                                        // Only reached when an override of ReadArcWiProductionData
                                        // returns 0, since the base version returns 151. The byte
                                        // pairs are swapped, decoded with the sensor encoding and
                                        // trimmed.
                                        ConnectedSensor.MeasuringPoint = Helper.GetSensorEncoding().GetString(Helper.ExchangeByteArrayOneByOne(point, 0, point.Length)).Trim();
                                    }
                                }
                                else
                                {  
                                    error = ReadArcWiProductionData(ConvertSensorScanDataToProperties(sensor), 1600, out _);
                                }
                            }
                        }
                        else if(string.IsNullOrEmpty(sensor.RawReferenceNumber) || string.IsNullOrEmpty(sensor.RawSerialNumber))
                        {
                            // Wired sensors missing a reference or serial number get both filled
                            // in from production data, written into the caller's sensor object.
                            var result = GetProductionData(sensor);
                            error = result.Item1;
                            productionData = result.Item2;
                            if (error == 0 && productionData != null)
                            {
                                sensor.RawReferenceNumber = productionData.RawReferenceNumber;
                                sensor.RawSerialNumber = productionData.RawSerialNumber;
                            }
                        }
                        else
                        {
                            // Both identifiers are already known, so a read of the dummy register
                            // is enough to show that the sensor answers.
                            error = ReadDummyRegister(sensor);
                        }
                        // Every EASYLINE path ends here with the last error, the previous sensor
                        // and the earlier availability from SetConnectedSensor.
                        return CompleteConnect(sensor, error, previousSensor, communicationAvailable);
                    default:
                        return (int) Error.Error_UnknownSensorDevice;
                }
            });
        }

        /// <summary>
        /// Runs on a thread-pool task; non-EASYLINE types return Error_UnknownSensorDevice.
        /// </summary>
        public async Task<int> DisconnectFromSensor(SensorScanData sensor)
        {
            return await Task.Run(() =>
            {
                string sensorType = sensor.SensorType;
                int error;
                switch(sensorType)
                {
                    case SensorType.EASYLINE:
                        // The write uses ConnectionRequired, so it returns 108 when this sensor is
                        // not the one in ConnectedSensor.
                        error = WriteRegister(sensor, 4352, new byte[]{0, 3, 0, 0, 0, 0, 0, 0}).Result;
                        // Runs whatever the write returned; the write's error is still what the
                        // caller gets.
                        CompleteDisconnect(sensor);
                        return error;
                    default:
                        return (int) Error.Error_UnknownSensorDevice;
                }
            });
        }

        /// <summary>
        /// Stops the single-run scheduler first, then raises a Connected notification for the
        /// sensor.
        /// </summary>
        private void OnSchedulerManagerRun(SensorScanData sensor)
        {
            SchedulerManager.Stop(SchedulerType.CommLibSingleRun);
            NotifySensorConnectionStateChanged(sensor, ConnectionState.Connected);
        }

        public async Task<int> DisconnectAllSensors()
        {
            // Copied to a local so the null check and the disconnect use the same sensor; returns
            // 0 when none is connected.
            var sensor = ConnectedSensor;
            return (sensor != null) ? await DisconnectFromSensor(sensor) : 0;
        }

        /// <summary>
        /// Writes the same 8-byte pattern used on disconnect, but to register 4288. It calls
        /// WriteToSensor directly rather than through ArcComLibCall, so the port is neither opened
        /// nor checked against ConnectedSensor and must already be usable.
        /// </summary>
        private int ResetOperatorLevel(ArcComLibDotNet.SensorProperties sensorProps)
        {
            byte[] newRegContent = { 0, 3, 0, 0, 0, 0, 0, 0 };
            return GetCommunication().WriteToSensor(sensorProps, 4288, newRegContent);
        }

        /// <summary>
        /// Hook called after every successful ArcComLibCall whose config required a connected
        /// sensor.
        /// </summary>
        protected virtual void ResponseReceivedFromSensor(SensorScanData sensor)
        {
        }

        /// <summary>
        /// Scheduler callback that checks whether the connected sensor is still there.
        /// </summary>
        private void OnTimeOut(object sender, EventArgs e)
        {
            // Snapshot, because ConnectedSensor can change during the check.
            var sensor = ConnectedSensor;
            // With no sensor the method returns before rescheduling, so the periodic check stops
            // until something schedules it again.
            if (sensor == null)
            {
                return;
            }
            // Still connected: only the indication is refreshed.
            if (IsStillConnected(sensor))
            {
                RefreshConnectionIndication();
            }
            else
            {
                // Blocks the scheduler callback until the disconnect task finishes.
                DisconnectFromSensor(sensor).Wait();
            }
            // Both outcomes reschedule, so after a disconnect one more run happens and then
            // returns at the null check.
            SchedulerManager.GetScheduler(SchedulerType.CommLibSingleRun).Reschedule(ConnectTimerInterval);
        }

        protected virtual void RefreshConnectionIndication()
        {
        }

        /// <summary>
        /// Returns how many registers a sensor-range address spans, or 0 when the address is not in
        /// the range.
        /// </summary>
        private static uint GetSensorRegisterCount(uint regAddr)
        {
            // Addresses below the base and odd addresses are not sensor registers.
            if (regAddr < SensorRegisterBaseAddress || (regAddr & 0x00000001) != 0)
            {
                return 0;
            }
            // For example, 65604 gives (65604 - 65600) / 2 = 2 registers.
            var regCount = (regAddr - SensorRegisterBaseAddress) / (uint)2;
            // Only 1 to 22 registers are valid, so 65600 gives 0 and the range ends at 65644;
            // 65646 gives 23 and is rejected.
            if (regCount < 1 || regCount > 22)
            {
                return 0;
            }
            return regCount;
        }

        private static bool IsSensorRegister(uint regAddr)
        {
            return GetSensorRegisterCount(regAddr) != 0;
        }

        /// <summary>
        /// Reads through ArcComLibCall with ConnectionRequired, so the sensor must be
        /// ConnectedSensor. The buffer is returned only when the result is 0; otherwise it is null.
        /// </summary>
        public async Task<Tuple<int, byte[]>> ReadRegister(SensorScanData sensor, uint regAddr, uint length)
        {
            return await Task.Run(() =>
            {
                int result = (int)Error.Error_UnknownSensorDevice;
                // Any type other than EASYLINE skips the call and returns
                // Error_UnknownSensorDevice with a null buffer.
                if (sensor.SensorType.Equals(SensorType.EASYLINE))
                {
                    ArcComLibFunc arcComLibFunc = delegate(out bool leaveComPortOpen, out object regContent)
                    {
                        // Asks ArcComLibCall to keep the port open after the read.
                        leaveComPortOpen = true;
                        regContent = null;
                        byte[] regContentTemp = null;
                        int error;
                        var sensorProperties = ConvertSensorScanDataToProperties(sensor);
                        // The requested length is in bytes, two per register. For example, address
                        // 65604 covers 2 registers, so the length must be 4. A wrong length
                        // returns InvalidRegistersCount without touching the port; any other
                        // address is read with the given length.
                        if (IsSensorRegister(regAddr) && length == GetSensorRegisterCount(regAddr) * 2)
                        {
                            error = GetCommunication().ReadFromSensor(sensorProperties, regAddr,
                                out regContentTemp);
                        }
                        else if (!IsSensorRegister(regAddr))
                        {
                            error = GetCommunication().ReadFromSensor(sensorProperties, regAddr, (int)length,
                                out regContentTemp);
                        }
                        else
                        {
                            error = (int)Error.ArcApi_InvalidRegistersCount;
                        }
                        if (error == (int)Error.ArcApi_Success)
                        {
                            regContent = regContentTemp;
                        }
                        return error;
                    };
                    // Uses the stored _scanMode, so a read does not change the port mode.
                    var config = ArcComLibCallConfig.ConnectionRequired(_scanMode, sensor);
                    result = ArcComLibCall(config, arcComLibFunc, out var regContentRes);
                    if (result == 0)
                    {
                        return new Tuple<int, byte[]>(result, regContentRes as byte[]);
                    }
                }
                return new Tuple<int, byte[]>(result, null);
            });
        }

        /// <summary>
        /// The base version returns 151 with no buffer; subclasses that can read production data
        /// override it.
        /// </summary>
        protected virtual int ReadArcWiProductionData(SensorProperties sensorProperties,
            uint dataFieldNr, out byte[] pBuffer)
        {
            pBuffer = null;
            return 151;
        }

        /// <summary>
        /// The base version returns 152 with no buffer.
        /// </summary>
        protected virtual int ReadWirelessConverterProductionData(uint dataFieldNr, out byte[] pBuffer)
        {
            pBuffer = null;
            return 152;
        }

        /// <summary>
        /// Tries up to three reads of register 2048 and stops at the first success.
        /// </summary>
        protected int ReadDummyRegister(SensorScanData sensor)
        {
            // Trace: retries goes 3→2 for the first read and 2→1 for the second, and after the
            // third read it is 0, so the loop ends and that read's error is returned.
            uint retries = 3;
            int error;
            do
            {
                retries--;
                // .Result blocks this thread until the read task ends.
                error = ReadRegister(sensor, 2048, 2).Result.Item1;
            }
            while (retries > 0 && error != 0);
            return error;
        }

        /// <summary>
        /// Converts the sensor outside the task and writes through ArcComLibCall with
        /// ConnectionRequired and the stored mode.
        /// </summary>
        public async Task<int> WriteRegister(SensorScanData sensor, uint regAddr, byte[] regContent)
        {
            var sensorProperties = ConvertSensorScanDataToProperties(sensor);
            ArcComLibFunc arcComLibFunc = delegate(out bool leaveComPortOpen, out object result)
            {
                leaveComPortOpen = true;
                result = null;
                // Checked inside the delegate, after the port has opened. Every address in the
                // 65600 sensor range is above 65535, so for example writing 65604 returns 115.
                if (regAddr > 65535)
                {
                    return 115;
                }
                return GetCommunication()
                    .WriteToSensor(sensorProperties, regAddr, regContent);
            };
            var config = ArcComLibCallConfig.ConnectionRequired(_scanMode, sensor);
            // Runs the locked call on a thread-pool task and awaits it.
            var error = await Task.Run(() => ArcComLibCall(config, arcComLibFunc, out _));
            // A successful write to register 1600 also updates the cached MeasuringPoint of the
            // connected sensor. The bytes are swapped pairwise by the helper, decoded with
            // Helper.GetSensorEncoding(), and trimmed.
            if (regAddr == 1600 && error == 0 && ConnectedSensor != null)
            {
                ConnectedSensor.MeasuringPoint = Helper.GetSensorEncoding()
                    .GetString(Helper.ExchangeByteArrayOneByOne(regContent, 0, regContent.Length)).Trim();
            }
            return error;
        }

        /// <summary>
        /// The base version always reports FunctionNotSupported.
        /// </summary>
        public virtual async Task<Tuple<int, byte[]>> ReadRecordData(SensorScanData sensor)
        {
            return await Task.Run(() => new Tuple<int, byte[]>((int)Error.ArcApi_FunctionNotSupported, null));
        }

        public bool IsConnected()
        {
            lock (ArcComLibLock)
            {
                return ConnectedSensor != null;
            }
        }

        /// <summary>
        /// If both sides have reference and serial numbers, identity is decided by those; otherwise
        /// measuring point and sensor type are compared. For example, a query without a serial
        /// number matches any connected sensor that has the same measuring point and type.
        /// </summary>
        public bool IsConnected(SensorScanData sensor)
        {
            lock (ArcComLibLock)
            {
                if (ConnectedSensor == null)
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(sensor.RawReferenceNumber)
                    && !string.IsNullOrEmpty(ConnectedSensor.RawReferenceNumber)
                    && !string.IsNullOrEmpty(sensor.RawSerialNumber)
                    && !string.IsNullOrEmpty(ConnectedSensor.RawSerialNumber))
                {
                    return string.Equals(ConnectedSensor.RawReferenceNumber, sensor.RawReferenceNumber) &&
                           string.Equals(ConnectedSensor.RawSerialNumber, sensor.RawSerialNumber);
                }
                return string.Equals(ConnectedSensor.MeasuringPoint, sensor.MeasuringPoint) &&
                       string.Equals(ConnectedSensor.SensorType, sensor.SensorType);
            }
        }

        /// <summary>
        /// One event carries several argument types: plain notifications, sensor connection changes
        /// and mobile connection changes.
        /// </summary>
        public event EventHandler<NotificationEventArgs> Notify;

        /// <summary>
        /// The base version returns 123 without scanning.
        /// </summary>
        public virtual int StartMobileScan(string deviceName)
        {
            return 123;
        }

        /// <summary>
        /// The base version returns 116 with no data.
        /// </summary>
        public virtual async Task<Tuple<int, byte[]>> ReadFromMobileAsync()
        {
            int result = 116;
            return await Task.FromResult(new Tuple<int, byte[]>(result, null));
        }

        /// <summary>
        /// The base version returns 115 without writing.
        /// </summary>
        public virtual async Task<int> WriteToMobileAsync(byte[] data, bool expectedCallback)
        {
            int result = 115;
            return await Task.FromResult(result);
        }

        /// <summary>
        /// The base version returns 123.
        /// </summary>
        public virtual int StopMobileScan()
        {
            return 123;
        }

        protected void NotifyNewAdvancedDongle()
        {
            Notify?.Invoke(this,
                new NotificationEventArgs
                {
                    NotificationType = NotificationType.NewAdvancedDongle
                });
        }

        /// <summary>
        /// Raised synchronously on the caller's thread.
        /// </summary>
        protected void NotifySensorConnectionStateChanged(SensorScanData sensor,
            ConnectionState state)
        {
            var args = new ConnectionStateChangedEventArgs(sensor, state);
            Notify?.Invoke(this, args);
        }

        protected void NotifyMobileConnectionStateChanged(ConnectionState state)
        {
            var args = new MobileConnectionStateChangedEventArgs(state);
            Notify?.Invoke(this, args);
        }

        protected abstract AbstractCommunication GetCommunication();

        /// <summary>
        /// Adapts an optional progress callback to the native delegate type; with a null callback,
        /// updates are ignored.
        /// </summary>
        protected AbstractCommunication.ProgressCallback GetInternalCallback(ProgressCallback progressCallback)
        {
            void Callback(uint percentage)
            {
                progressCallback?.Invoke(percentage);
            }
            return Callback;
        }

        /// <summary>
        /// Runs inside ArcComLibCall under ArcComLibLock with the port open. It returns an error
        /// code, says whether the port may stay open, and hands back any result.
        /// </summary>
        protected delegate int ArcComLibFunc(out bool leaveComPortOpen, out object result);

        /// <summary>
        /// Runs one native operation under ArcComLibLock: it enforces the config's connection rule,
        /// opens the port in the requested mode if needed, runs the delegate, and then returns the
        /// port to the state the rules allow.
        /// </summary>
        protected int ArcComLibCall(ArcComLibCallConfig config, ArcComLibFunc arcComLibFunc,
            out object result, CommunicationBecameAvailable communicationBecameAvailable = null)
        {
            var error = 0;
            result = null;
            // Filtered and cloned so that it can be compared with _scanMode, which is always
            // stored already filtered.
            var scanMode = FilterScanMode(config.ScanMode).Clone();
            lock (ArcComLibLock)
            {
                // NoSensorConnected configs fail with ErrConnected while any sensor is connected.
                if (config.NoSensorConnected && IsConnected())
                {
                    return config.ErrConnected;
                }
                if (config.SensorConnectionRequired)
                {
                    // The target must be the connected sensor by Equals; otherwise 108 is returned
                    // after logging.
                    if (ConnectedSensor == null || !ConnectedSensor.Equals(config.Sensor))
                    {
                        Logger?.Warning(Strings.UI_GotDisconnected, 108);
                        if (ConnectedSensor == null)
                        {
                            Logger?.Information(Strings.ConnectedSensornullperformedOn, config.Sensor?.MeasuringPoint);
                        }
                        else
                        {
                            Logger?.Information(Strings.ConnectedSensormeasuringPointPerformedOn,
                                ConnectedSensor.MeasuringPoint, config.Sensor?.MeasuringPoint);
                        }
                        return 108;
                    }
                }
                var modeChanged = false;
                // Availability on entry; the keep-open and restore decisions below depend on it.
                var communicationAvailable = CommunicationAvailable;
                if (error == 0)
                {
                    modeChanged = !_scanMode.Equals(scanMode);
                }
                // A different mode forces the open port closed, so it is reopened below with the
                // requested settings.
                if (modeChanged && CommunicationAvailable)
                {
                    GetCommunication().CloseComPort();
                    CommunicationAvailable = false;
                }
                if (error == 0 && !CommunicationAvailable)
                {
                    // Opens with the requested mode, not the stored one; this fails if no port has
                    // been chosen.
                    CommunicationAvailable = OpenCommunication(GetCommunication(), scanMode);
                }
                if (error == 0 && !CommunicationAvailable)
                {
                    // If the port cannot be opened, the config's own error is returned and the
                    // delegate is not run.
                    error = config.ErrCommChannelNotAvailable;
                }
                var leaveComPortOpen = false;
                if (error == 0)
                {
                    // The callback runs only when the port was closed on entry and has just
                    // opened.
                    if (communicationAvailable == false && communicationBecameAvailable != null)
                    {
                        communicationBecameAvailable();
                    }
                    // leaveComPortOpen stays false when the delegate is not run.
                    error = arcComLibFunc(out leaveComPortOpen, out result);
                }
                // The port stays as it is if it is not open, if the mode is unchanged and the port
                // was open on entry (unless the config ignores that), if the delegate asked to
                // keep it open in the stored mode, or if a sensor is connected.
                if (!CommunicationAvailable ||
                    (!modeChanged && communicationAvailable != false &&
                     !config.IgnorePreviousComAvailability) ||
                    (leaveComPortOpen && _scanMode.Equals(scanMode)) || IsConnected())
                {

                }
                else
                {
                    // Otherwise the port is closed; for example, a sensor scan in the stored mode
                    // with leaveComPortOpen false and no sensor ends here.
                    GetCommunication().CloseComPort();
                    CommunicationAvailable = false;
                }
                // Restores the state on entry. For example, with the port open and a NoConnection
                // call in another mode, the port is closed, reopened in that mode, closed again
                // after the delegate, and reopened here with _scanMode.
                if (communicationAvailable && !config.IgnorePreviousComAvailability && !CommunicationAvailable)
                {
                    CommunicationAvailable = OpenCommunication(GetCommunication());
                }
            }
            // Runs outside the lock, so hook overrides do not hold ArcComLibLock.
            if (error == 0 && config.SensorConnectionRequired)
            {
                ResponseReceivedFromSensor(config.Sensor);
            }
            // Every caller sees error 26 reported as 130.
            if (error == 26)
            {
                error = 130;
            }
            return error;
        }

        /// <summary>
        /// Probes by running an empty delegate through ArcComLibCall. This opens the port if
        /// possible and leaves it open, because the delegate asks for that in the stored mode.
        /// </summary>
        public int IsCommunicationAvailable(out bool available)
        {
            var availableNow = false;
            ArcComLibFunc arcComLibFunc = delegate(out bool leaveComPortOpen, out object result)
            {
                leaveComPortOpen = true;
                result = null;
                // The delegate only runs once the port is open, so this reads true whenever it
                // runs.
                availableNow = CommunicationAvailable;
                return 0;
            };
            // IgnoreConnection: works whether or not a sensor is connected, and failure to open
            // gives 120.
            var config = ArcComLibCallConfig.IgnoreConnection(_scanMode, 120);
            var error = ArcComLibCall(config, arcComLibFunc, out _);
            // Any nonzero error leaves available false.
            available = false;
            if (error == 0)
            {
                available = availableNow;
            }
            else if (error == 120)
            {
                // Failure to open is not treated as an error: the method returns 0 with available
                // false.
                error = 0;
            }
            return error;
        }

        /// <summary>
        /// Reads the flag without the lock or any port access.
        /// </summary>
        public bool IsCommunicationAvailable()
        {
            return CommunicationAvailable;
        }

        /// <summary>
        /// Asks the licensing manager only while checking is enabled and the advanced flag is still
        /// false; the notification is raised when the flag first becomes true.
        /// </summary>
        protected void CheckAdvancedVersion()
        {
            if (_checkAdvancedDongle && !_isAdvancedVersion)
            {
                _isAdvancedVersion = LicensingManager.IsAdvancedVersion();
                if (_isAdvancedVersion)
                {
                    Notify?.Invoke(this, new NotificationEventArgs
                    {
                        NotificationType = NotificationType.NewAdvancedDongle
                    });
                }
            }
        }

        /// <summary>
        /// Per-call rules for ArcComLibCall. The factories below choose between requiring no
        /// connected sensor, requiring a specific sensor, or ignoring connections, and they set the
        /// error codes and whether earlier port availability counts.
        /// </summary>
        protected struct ArcComLibCallConfig
        {
            /// <summary>
            /// Requested mode; ArcComLibCall filters it and compares it with _scanMode.
            /// </summary>
            public readonly SensorScanMode ScanMode;
            /// <summary>
            /// When true, the call is refused while any sensor is connected.
            /// </summary>
            public readonly bool NoSensorConnected;
            /// <summary>
            /// Returned when NoSensorConnected refuses the call.
            /// </summary>
            public readonly int ErrConnected;
            /// <summary>
            /// When true, Sensor must equal ConnectedSensor.
            /// </summary>
            public readonly bool SensorConnectionRequired;
            public readonly SensorScanData Sensor;
            /// <summary>
            /// Returned when the port cannot be opened.
            /// </summary>
            public readonly int ErrCommChannelNotAvailable;
            /// <summary>
            /// When true, the port is closed after the call even if it was open before, and it is
            /// not reopened afterwards.
            /// </summary>
            public readonly bool IgnorePreviousComAvailability;

            /// <summary>
            /// Private, so only the factories below can set the combination of flags.
            /// </summary>
            private ArcComLibCallConfig(SensorScanMode scanMode, bool noSensorConnected, int errConnected, bool sensorConnectionRequired,
                SensorScanData sensor, int errCommChannelNotAvailable, bool ignorePreviousComAvailability)
            {
                ScanMode = scanMode;
                NoSensorConnected = noSensorConnected;
                ErrConnected = errConnected;
                SensorConnectionRequired = sensorConnectionRequired;
                Sensor = sensor;
                ErrCommChannelNotAvailable = errCommChannelNotAvailable;
                IgnorePreviousComAvailability = ignorePreviousComAvailability;
            }

            /// <summary>
            /// Error 120 if the port cannot open.
            /// </summary>
            public static ArcComLibCallConfig SensorScanConfig(SensorScanMode scanMode)
            {
                return SensorScanConfig(scanMode, 120);
            }

            private static ArcComLibCallConfig SensorScanConfig(SensorScanMode scanMode, int errCommChannelNotAvailable)
            {
                // Refuses while connected but with error value 0, and ignores earlier
                // availability.
                return new ArcComLibCallConfig(scanMode, true, 0, false, null,
                    errCommChannelNotAvailable, true);
            }

            private static ArcComLibCallConfig NoConnection(SensorScanMode scanMode)
            {
                return NoConnection(scanMode, 120);
            }

            /// <summary>
            /// Refuses while connected, with 108.
            /// </summary>
            public static ArcComLibCallConfig NoConnection(SensorScanMode scanMode, int errCommChannelNotAvailable)
            {
                return NoConnection(scanMode, errCommChannelNotAvailable, 108);
            }

            public static ArcComLibCallConfig NoConnection(SensorScanMode scanMode, int errCommChannelNotAvailable, int errConnected)
            {
                // The caller chooses both error codes, and earlier availability is respected.
                return new ArcComLibCallConfig(scanMode, true, errConnected, false, null,
                    errCommChannelNotAvailable, false);
            }

            /// <summary>
            /// Error 120 if the port cannot open.
            /// </summary>
            public static ArcComLibCallConfig ConnectionRequired(SensorScanMode scanMode, SensorScanData sensor)
            {
                return ConnectionRequired(scanMode, sensor, 120);
            }

            private static ArcComLibCallConfig ConnectionRequired(SensorScanMode scanMode, SensorScanData sensor,
                int errCommChannelNotAvailable)
            {
                // Requires this exact sensor to be connected.
                return new ArcComLibCallConfig(scanMode, false, 0, true, sensor,
                    errCommChannelNotAvailable, false);
            }

            /// <summary>
            /// No connection checks at all; only failure to open the port gives an error.
            /// </summary>
            public static ArcComLibCallConfig IgnoreConnection(SensorScanMode scanMode
                , int errCommChannelNotAvailable = 120)
            {
                return new ArcComLibCallConfig(scanMode, false, 0, false, null,
                    errCommChannelNotAvailable, false);
            }
        }

        /// <summary>
        /// Invoked inside ArcComLibCall, under the lock and before the delegate, only when the port
        /// was closed on entry.
        /// </summary>
        protected delegate void CommunicationBecameAvailable();
    }
}
