/*
 * Adapts a Bluetooth dongle to the COM-port-based channel base class, so that sensor scans, mobile
 * messaging and firmware updates all go through the base class's ArcComLibCall wrapper around a
 * BluetoothCommunication instance. A handler on the LMScheduler Run event polls whether the
 * dongle's master chip is present and raises a notification when that changes. Reads and writes to
 * the mobile side stamp lastActivityTimestamp, which that handler compares before it probes.
 * StopMobileScan stops the same scheduler and can reset connectionState, so both paths share that
 * field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ArcComLibDotNet;
using Arc.Common;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Interfaces;

namespace Arc.Communication.NativeWrapper
{
    /// <summary>
    /// Production-data and firmware members cast bleCommunication to WirelessCommunication, so the
    /// instance passed in must be of that type or those casts throw InvalidCastException.
    /// </summary>
    public class BleCommChannel : ComPortBasedCommunicationChannel, ISensorFirmwareUpdater, IDeviceFirmwareUpdater, IBluetoothCommunicationChannel
    {
        private readonly BluetoothCommunication bleCommunication;
        private readonly string advancedDonglePartNumberPrefix = "AD63160A-C6BC";
        private readonly int connectionCheckDelayMs = 2000;
        /// <summary>
        /// Last state that was notified. The timer handler compares against it to raise only
        /// changes, and StopMobileScan resets it.
        /// </summary>
        private Enums.ConnectionState connectionState = Enums.ConnectionState.Disconnected;
        /// <summary>
        /// Masked TickCount in milliseconds, set by ReadFromMobile and WriteToMobile and read by
        /// HandleConnectionTimer. Masking keeps it in 0..Int32.MaxValue.
        /// </summary>
        private int lastActivityTimestamp = 0;
        private readonly ISchedulerManager  schedulerManager;

        public BleCommChannel(ISchedulerManager schedulerManager, ILoggingFactory loggingFactory)
            : this(new BluetoothCommunication(), schedulerManager, loggingFactory)
        {
        }
        
        /// <summary>
        /// Lets a caller supply the BluetoothCommunication instance; the public constructor passes
        /// a new one. The handler is attached to the LMScheduler only after the fields it reads
        /// have been assigned.
        /// </summary>
        protected BleCommChannel(BluetoothCommunication communication, ISchedulerManager schedulerManager, ILoggingFactory loggingFactory)
            : base(schedulerManager)
        {
            this.Logger = loggingFactory.GetLoggingAdapter(this.GetType());
            this.bleCommunication = communication;
            this.schedulerManager = schedulerManager;

            this.schedulerManager.GetScheduler(SchedulerType.LMScheduler).Run += this.HandleConnectionTimer;
        }

        public override Enums.CommunicationType GetCommunicationType()
        {
            return Enums.CommunicationType.Bluetooth;
        }

        protected override AbstractCommunication GetCommunication()
        {
            return this.bleCommunication;
        }

        /// <summary>
        /// Ignores the requested mode and always returns the default manual scan mode.
        /// </summary>
        protected override SensorScanMode FilterScanMode(SensorScanMode scanMode)
        {
            return SensorScanMode.GetDefaultManualScanMode();
        }

        /// <summary>
        /// Returning false keeps the operator level when the base class handles a disconnect.
        /// </summary>
        protected override bool ResetOperatorLevelOnDisconnected()
        {
            return false;
        }

        /// <summary>
        /// A failed probe counts as not connected. On success, the check relies on the enum's
        /// declared order: every status from Connected through Bonded counts as still connected.
        /// </summary>
        protected override bool IsStillConnected(SensorScanData sensor)
        {
            BluetoothCommunication.BleConnectStatus connectStatus;
            if (GetSensorConnectStatus(sensor, out connectStatus) != 0)
            {
                return false;
            }

            return connectStatus >= BluetoothCommunication.BleConnectStatus.Connected && connectStatus <= BluetoothCommunication.BleConnectStatus.Bonded;
        }

        /// <summary>
        /// The stopwatch exists only if performance logging was enabled at entry. The finally block
        /// logs even when the scan throws. The null-conditional calls avoid a
        /// NullReferenceException if the setting turns on during the scan, and in that case the
        /// elapsed text is empty.
        /// </summary>
        public override Tuple<int, List<SensorScanData>> ScanSensors()
        {
            Stopwatch stopwatch = null;

            try
            {
                if (Logger.IsDevicesScanPerformanceLoggingEnabled())
                {
                    stopwatch = Stopwatch.StartNew();
                }

                // GetSensorConnectStatus is passed in so that the full scan can query each
                // sensor's connection state through the same wrapped call.
                return FullScanSensors(GetScanMode(), true, GetSensorConnectStatus);
            }
            finally
            {
                if (Logger.IsDevicesScanPerformanceLoggingEnabled())
                {
                    stopwatch?.Stop();
                    Logger.Debug("[DevicesScanPerformance] All scanning finished in " + stopwatch?.Elapsed.TotalMilliseconds + "ms");
                }
            }
        }

        /// <summary>
        /// Converts the scan data to SensorProperties and asks the dongle whether the sensor is
        /// present, inside ArcComLibCall with an IgnoreConnection config. The status stays
        /// Disconnected unless the lambda runs and sets it. The return value is the wrapper's
        /// result code, where 0 means success.
        /// </summary>
        private int GetSensorConnectStatus(SensorScanData sensor, out BluetoothCommunication.BleConnectStatus connectionStatus)
        {
            SensorProperties sensorProperties = ConvertSensorScanDataToProperties(sensor);
            BluetoothCommunication.BleConnectStatus myConnectionStatus = BluetoothCommunication.BleConnectStatus.Disconnected;

            ArcComLibCallConfig callConfig = ArcComLibCallConfig.IgnoreConnection(GetScanMode(), 120);

            object additionalDataOutValue;
            var result = ArcComLibCall(callConfig,
                (out bool leaveComPortOpen, out object additionalDataOut) =>
                {
                    leaveComPortOpen = false;
                    additionalDataOut = null;
                    return bleCommunication.IsSensorPresent(sensorProperties, out myConnectionStatus);
                },
                out additionalDataOutValue);

            connectionStatus = myConnectionStatus;
            return result;
        }

        private void HandleConnectionTimer(object sender, EventArgs e)
        {
            // Masking clears the sign bit, so the tick value stays non-negative after TickCount
            // wraps. The masked difference still gives the true elapsed time across a wrap. For
            // example, last = 2147483000 and current = 500 give 500 - 2147483000 = -2147482500,
            // which masks to 1148 ms.
            int currentTimestampMs = Environment.TickCount & Int32.MaxValue;
            var elapsedSinceActivityMs = currentTimestampMs - lastActivityTimestamp & Int32.MaxValue;
            var scheduler = schedulerManager.GetScheduler(SchedulerType.LMScheduler);

            // The predicate is true when at least connectionCheckDelayMs (2000 ms) has passed
            // since the last read or write. When CheckCondition returns true, the handler only
            // reschedules and skips the probe.
            if (scheduler.CheckCondition(
                () => elapsedSinceActivityMs >= connectionCheckDelayMs))
            {
                scheduler.Reschedule(this.ConnectTimerInterval);
                return;
            }

            // Seeded with the stored state, so if the lambda never runs the comparison below sees
            // no change.
            Enums.ConnectionState currentConnectionState = connectionState;

            ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 120);

            object additionalDataOutValue;
            // The lambda always returns 0, so only ArcComLibCall's own result decides whether the
            // probed state is used. Inside it, a present master chip maps to Connected and an
            // absent one to Disconnected.
            if (ArcComLibCall(callConfig,
                (out bool leaveComPortOpen, out object additionalDataOut) =>
                {
                    leaveComPortOpen = false;
                    additionalDataOut = null;

                    bool masterChipPresent = bleCommunication.IsMasterChipPresent();

                    currentConnectionState = masterChipPresent ? Enums.ConnectionState.Connected : Enums.ConnectionState.Disconnected;

                    return 0;
                },
                out additionalDataOutValue) == 0)
            {
                if (currentConnectionState != connectionState)
                {
                    // On a change to Connected, the handler waits connectionCheckDelayMs through
                    // the scheduler before notifying. A change to Disconnected is notified at
                    // once.
                    if (currentConnectionState == Enums.ConnectionState.Connected)
                    {
                        scheduler.Sleep(connectionCheckDelayMs);
                    }

                    this.NotifyMobileConnectionStateChanged(currentConnectionState);
                    // Stored only after notifying, so the next tick compares against the state
                    // that was last announced.
                    connectionState = currentConnectionState;
                }
            }

            // Every path that reaches the probe ends by rescheduling, whether or not the call
            // succeeded.
            scheduler.Reschedule(ConnectTimerInterval);
        }

        public async override Task<Tuple<int, byte[]>> ReadFromMobileAsync()
        {
            return await Task.Run(() => ReadFromMobile());
        }

        /// <summary>
        /// Marks activity before reading, so the timer handler measures elapsed time from this
        /// call. Reads from the master through RunWithTimeout with 50000 as its second argument. On
        /// a non-zero result, the data is discarded and null is returned with the code. Otherwise
        /// the tuple holds 0 and the buffer that ReadFromMaster filled.
        /// </summary>
        private Tuple<int, byte[]> ReadFromMobile()
        {
            lastActivityTimestamp = Environment.TickCount & Int32.MaxValue;
            byte[] data = null;

            ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 121);

            object additionalDataOutValue;
            var result = ArcComLibCall(callConfig, (out bool leaveComPortOpen, out object additionalDataOut) =>
            {
                leaveComPortOpen = false;
                additionalDataOut = null;

                return RunWithTimeout(successful =>
                {
                    // The priority and the integer out values are discarded; only the payload is
                    // kept.
                    var resultVal = bleCommunication.ReadFromMaster(out MessagePriorityLevel _, out int _, out data);
                    successful = resultVal == 0;
                    return resultVal;
                },
                50000);

            }, out additionalDataOutValue);

            if (result != 0)
            {
                return new Tuple<int, byte[]>(result, null);
            }

            return new Tuple<int, byte[]>(0, data);
        }

        public async override Task<int> WriteToMobileAsync(byte[] data, bool expectedCallback)
        {
            return await Task.Run(() => WriteToMobile(data));
        }

        /// <summary>
        /// Sends one frame of exactly 20 bytes. Longer input returns 142 without touching the
        /// dongle. Shorter input is zero-padded, so a 5-byte message goes out as 20 bytes whose
        /// last 15 are 0. A null array throws at the length check.
        /// </summary>
        private int WriteToMobile(byte[] data)
        {
            this.lastActivityTimestamp = Environment.TickCount & Int32.MaxValue;

            int resultVal = 0;

            if (data.Length > 20)
            {
                resultVal = 142;
            }

            byte[] newData = null;
            if (resultVal == 0)
            {
                newData = new byte[20];
                for (int i = 0; i < data.Length; i++)
                {
                    newData[i] = data[i];
                }

                // The 20 ms pause runs before every accepted write, ahead of the native call.
                Thread.Sleep(20);
            }

            ArcComLibFunc function = (out bool leaveComPortOpen, out object additionalDataOut) =>
            {
                // Set to true, so the port stays open for the next frame, unlike the other calls
                // in this class, which close it.
                leaveComPortOpen = true;
                additionalDataOut = null;
                return bleCommunication.WriteToMaster(newData);
            };

            // The native write runs only if the length check passed. Otherwise 142 is returned
            // unchanged.
            if (resultVal == 0)
            {
                ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 121);
                object additionalDataOutValue;
                resultVal = ArcComLibCall(callConfig, function, out additionalDataOutValue);
            }

            return resultVal;

        }

        public override int StopMobileScan()
        {
            ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 120);

            object additionalDataOutValue;
            return ArcComLibCall(callConfig,
                (out bool leaveComPortOpen, out object additionalDataOut) =>
                {
                    leaveComPortOpen = true;
                    additionalDataOut = null;

                    int resultVal = bleCommunication.SwitchDongleMode(BluetoothCommunication.DongleMode.Idle);
                    if (resultVal != 0)
                    {
                        // Any non-zero result from switching to Idle is reported as 123, and
                        // leaveComPortOpen stays true.
                        resultVal = 123;
                    }
                    else
                    {
                        // Only a successful switch to Idle stops the scheduler, clears
                        // leaveComPortOpen and sends a Disconnected notification. The notification is
                        // sent only if the state was Connected.
                        leaveComPortOpen = false;
                        schedulerManager.Stop(SchedulerType.LMScheduler);
                        if (connectionState == Enums.ConnectionState.Connected)
                        {
                            connectionState = Enums.ConnectionState.Disconnected;
                            NotifyMobileConnectionStateChanged(connectionState);
                        }
                    }

                    return resultVal;
                },
                out additionalDataOutValue);
        }

        /// <summary>
        /// Reports a fixed list that holds only PasskeyEntry; the dongle is not queried. The
        /// features list is null if ArcComLibCall does not run the lambda.
        /// </summary>
        public int GetSupportedBluetoothFeatures(out List<Enums.BluetoothFeature> features)
        {
            List<Enums.BluetoothFeature> localFeatures = null;

            ArcComLibCallConfig callConfig = ArcComLibCallConfig.IgnoreConnection(GetScanMode(), 120);

            object additionalDataOutValue;
            int resultVal = ArcComLibCall(callConfig,
                (out bool leaveComPortOpen, out object additionalDataOut) =>
                {
                    leaveComPortOpen = false;
                    additionalDataOut = null;

                    Enums.BluetoothFeature[] localFeaturesArr =
                    {
                        Enums.BluetoothFeature.PasskeyEntry
                    };

                    localFeatures = new List<Enums.BluetoothFeature>(localFeaturesArr);
                    return 0;
                },
                out additionalDataOutValue);

            features = localFeatures;
            return resultVal;
        }

        /// <summary>
        /// Values match the raw status bytes that SetMode decodes.
        /// </summary>
        private enum DongleRfStatus
        {
            Idle = 0x00,
            Master = 0x10,
            Slave = 0x20,
            Advertising = 0x30,
            Connected = 0x40
        }

        /// <summary>
        /// Requests desiredMode and decodes the status byte the dongle returns into currentMode. An
        /// unknown byte yields Idle with result 114. A failed native call yields Idle with the
        /// native error code unchanged.
        /// </summary>
        private int SetMode(DongleRfStatus desiredMode, out DongleRfStatus currentMode)
        {
            byte currentModeByte = 0;
            int resultVal = bleCommunication.GetSetRfStatusOfDongle((byte)desiredMode, out currentModeByte);
            if (resultVal == 0)
            {
                switch (currentModeByte)
                {
                    case 0x00:
                        currentMode = DongleRfStatus.Idle;
                        break;
                    case 0x10:
                        currentMode = DongleRfStatus.Master;
                        break;
                    case 0x20:
                        currentMode = DongleRfStatus.Slave;
                        break;
                    case 0x30:
                        currentMode = DongleRfStatus.Advertising;
                        break;
                    case 0x40:
                        currentMode = DongleRfStatus.Connected;
                        break;
                    default:
                        currentMode = DongleRfStatus.Idle;
                        resultVal = 114; // System State
                        break;
                }

            }
            else
            {
                currentMode = DongleRfStatus.Idle;
            }

            return resultVal;
        }

        /// <summary>
        /// Raises the advanced-dongle notification only when reading the part number succeeds and
        /// the number starts with the stored prefix. A failed read is ignored.
        /// </summary>
        private void CheckAdvancedDongle()
        {
            string partNumber = string.Empty;
            if (bleCommunication.GetPartNumber(out partNumber) == 0 && partNumber.StartsWith(advancedDonglePartNumberPrefix))
            {
                NotifyNewAdvancedDongle();
            }
        }

        /// <summary>
        /// Delegates directly to the native object without the ArcComLibCall wrapper; the caller
        /// receives the native result code.
        /// </summary>
        protected override int ReadArcWiProductionData(SensorProperties sensorProperties, uint dataFieldNr, out byte[] pBuffer)
        {
            return ((WirelessCommunication)bleCommunication).ReadArcWiAdapterProductionData(sensorProperties, dataFieldNr, out pBuffer);
        }

        protected override int ReadWirelessConverterProductionData(uint dataFieldNr, out byte[] pBuffer)
        {
            return ((WirelessCommunication)bleCommunication).ReadWirelessConverterProductionData(dataFieldNr, out pBuffer);
        }

        /// <summary>
        /// Runs the native converter-firmware validation through ArcComLibCall with a NoConnection
        /// config and returns its result code.
        /// </summary>
        public int ValidateDeviceFwFile(string path)
        {
            ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 146);

            object additionalDataOutValue;
            return ArcComLibCall(callConfig,
                (out bool leaveComPortOpen, out object additionalDataOut) =>
                {
                    leaveComPortOpen = false;
                    additionalDataOut = null;
                    return ((WirelessCommunication)bleCommunication).ValidateWirelessConverterFwFile(path);
                },
                out additionalDataOutValue);
        }

        /// <summary>
        /// The update verifies after writing. Progress is forwarded to the caller's callback, so a
        /// null callback throws when the lambda runs.
        /// </summary>
        public int UpdateDeviceFwFromFile(string path, ProgressCallback progressCallback)
        {
            ArcComLibFunc function = (out bool leaveComPortOpen, out object additionalDataOut) =>
            {
                leaveComPortOpen = false;
                additionalDataOut = null;
                return ((WirelessCommunication)bleCommunication).UpdateWirelessConverterFirmwareFromFile(path, Arc.Communication.Common.Enums.UpdateType.VerifyAfterUpdate, progressCallback.Invoke);
            };

            ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 146);

            object additionalDataOutValue;
            return ArcComLibCall(callConfig, function, out additionalDataOutValue);
        }

        /// <summary>
        /// An operator level that cannot be converted returns its error code before the dongle is
        /// contacted. The scanMode argument is not used; the channel's own GetScanMode is used for
        /// the config.
        /// </summary>
        public int ValidateSensorFwFile(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd)
        {
            int resultVal = OperatorLevelUtils.ConvertOpLevel(opLevel, out string opLevelArcStr);
            if (resultVal != 0)
            {
                return resultVal;
            }

            ArcComLibFunc function = (out bool leaveComPortOpen, out object additionalDataOut) =>
            {
                leaveComPortOpen = false;
                additionalDataOut = null;
                return ((WirelessCommunication)bleCommunication).ValidateArcWiAdapterFwFile(ConvertSensorScanDataToProperties(sensor), path, opLevelArcStr, opLevelPwd);
            };

            ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 146);

            object additionalDataOutValue;
            return ArcComLibCall(callConfig, function, out additionalDataOutValue);
        }

        /// <summary>
        /// Same order as ValidateSensorFwFile: the operator level is converted first, then the
        /// update runs with verification. If ArcComLibCall returns a non-null additional-data
        /// object, it becomes the result. Otherwise the plain result code is wrapped in a new
        /// SensorFirmwareUpdateResult.
        /// </summary>
        public SensorFirmwareUpdateResult UpdateSensorFw(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd, ProgressCallback progressCallback)
        {
            int resultVal = OperatorLevelUtils.ConvertOpLevel(opLevel, out string opLevelArcStr);
            if (resultVal != 0)
            {
                return new SensorFirmwareUpdateResult(resultVal);
            }

            ArcComLibFunc function = (out bool leaveComPortOpen, out object additionalDataOut) =>
            {
                leaveComPortOpen = false;
                additionalDataOut = null;
                return ((WirelessCommunication)bleCommunication).UpdateArcWiAdapterFirmwareFromFile(ConvertSensorScanDataToProperties(sensor), path, opLevelArcStr, opLevelPwd, Arc.Communication.Common.Enums.UpdateType.VerifyAfterUpdate, progressCallback.Invoke);
            };

            ArcComLibCallConfig callConfig = ArcComLibCallConfig.NoConnection(GetScanMode(), 146);

            object additionalDataOutValue;
            resultVal = ArcComLibCall(callConfig, function, out additionalDataOutValue);

            return additionalDataOutValue != null ? (SensorFirmwareUpdateResult)additionalDataOutValue : new SensorFirmwareUpdateResult(resultVal);
        }
    }
}
