/*
 * Gives callers one entry point for sensor communication, passing each request to the channel that
 * matches the sensor's or adapter's CommunicationType, as supplied by the channels provider. The
 * facade and the devices scanner share one lock object, which also guards the two client
 * delegates. Channel Notify events come into Notify and are forwarded to whichever sensor or
 * mobile delegate is registered. Starting the advertiser scan stops the mobile scan first, and
 * starting the mobile scan stops the advertiser scan first. After a scan stops or a sensor
 * disconnects, channels that are idle are closed. Most methods report failure as an int status
 * code, and callers treat any non-zero value as failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;

namespace Arc.Communication.Common
{
    /// <summary>
    /// Most public methods return a CommunicationExitStatus value cast to int, or carry one in a
    /// tuple or result object, rather than throwing. The constructor's null checks,
    /// GetWirelessAdapters and Notify can throw.
    /// </summary>
    public class CommunicationFacade : ICommunicationFacade
    {
        /// <summary>
        /// Created once in the constructor for the runtime type, so a derived facade logs under its
        /// own type.
        /// </summary>
        private readonly Arc.Common.Interfaces.ILoggingAdapter mLog;

        /// <summary>
        /// Set only in the constructor, after the scanner has been given the shared lock and the
        /// channels provider.
        /// </summary>
        protected IDevicesScanner DevicesScanner;
        protected ISupportedChannelsProvider SupportedChannelsProvider;
        /// <summary>
        /// Locked by the facade around delegate changes and the IsStarted check. The same instance
        /// is also given to the scanner as its ExternalsSyncObject.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Holds at most one listener. RegisterForSensorConnectionEvents fills it only while it is
        /// empty, and UnregisterFromSensorConnectionEvents clears it.
        /// </summary>
        private ISensorConnectionDelegate mSensorConnectionDelegate;
        /// <summary>
        /// A non-null value means a mobile scan session is active, and StartMobileScan uses it as
        /// its busy flag.
        /// </summary>
        private IMobileConnectionDelegate mMobileConnectionDelegate;

        /// <summary>
        /// Checks the scanner and the logging factory before the logger is created, and checks the
        /// provider while assigning it. Notify is attached to every channel in Channels, and Exit
        /// detaches it again. The BLE peripheral channel is only subscribed in StartMobileScan.
        /// </summary>
        public CommunicationFacade(ISupportedChannelsProvider supportedChannelsProvider, IDevicesScanner devicesScanner, Arc.Common.Interfaces.ILoggingFactory loggingFactory)
        {
            if (devicesScanner == null)
            {
                throw new ArgumentNullException(nameof(devicesScanner), @"DevicesScanner is null.");
            }

            if (loggingFactory == null)
            {
                throw new ArgumentNullException(nameof(loggingFactory));
            }

            mLog = loggingFactory.GetLoggingAdapter(GetType());
            SupportedChannelsProvider = supportedChannelsProvider ?? throw new ArgumentNullException(nameof(supportedChannelsProvider), $@"{nameof(supportedChannelsProvider)} is null.");
            devicesScanner.ExternalsSyncObject = lockObject;    //to avoid deadlock use common sync object
            devicesScanner.SupportedChannelsProvider = SupportedChannelsProvider;
            DevicesScanner = devicesScanner;
            foreach (var channel in SupportedChannelsProvider.Channels)
            {
                channel.Notify += Notify;
            }
        }

        /// <summary>
        /// Runs on whatever thread raised the channel event. The delegate's callback runs while the
        /// lock is held, so a registration or unregistration from another thread waits until it
        /// returns. With no delegate registered, the change is only logged.
        /// </summary>
        public void SensorConnectionStateChanged(SensorScanData sensor, ConnectionState connectionState)
        {
            lock (lockObject)
            {
                mLog.Debug($"Sensor sn: {sensor.MeasuringPoint} state changed {connectionState}.");
                mSensorConnectionDelegate?.SensorConnectionStateChanged(sensor, connectionState);
                // RfAddress is a byte array, so it is logged in Base64 form.
                mLog.Debug($"Sensor with RfAddress: {Convert.ToBase64String(sensor.RfAddress)} state changed {connectionState}.");
            }
        }

        /// <summary>
        /// As with sensor events, the callback runs inside the lock. A concurrent StopMobileScan
        /// therefore cannot clear the delegate while it is being called.
        /// </summary>
        public void MobileConnectionStateChanged(ConnectionState newState)
        {
            lock (lockObject)
            {
                mMobileConnectionDelegate?.MobileConnectionStateChanged(newState);
                mLog.Debug(@"Mobile state changed {0}.", newState);
            }
        }

        /// <summary>
        /// Steps run in this order: the mobile scan is stopped, the scanner is checked, the mode is
        /// applied to each channel, the delegate is registered, and then the scanner is started. A
        /// scanner that is already started gives alreadyRunning before scanMode is checked, even
        /// when scanMode is null.
        /// </summary>
        public int StartAdvertiserScan(SensorScanMode scanMode, ISensorScanDelegate sensorScanDelegate)
        {
            mLog.Debug("Starting scanning for sensors");
            StopMobileScan();
            lock (lockObject)
            {
                if (DevicesScanner.IsStarted)
                {
                    mLog.Warning(@"Another scanning session is currently active: {0}.", CommunicationExitStatus.eDPAPIComLayer_alreadyRunning);
                    return (int)CommunicationExitStatus.eDPAPIComLayer_alreadyRunning;
                }

                if (scanMode == null)
                {
                    return (int)CommunicationExitStatus.eDPAPIComLayer_deviceNotValidInstance;
                }

                foreach (var communicationChannel in SupportedChannelsProvider.Channels)
                {
                    // The loop stops at the first channel that returns non-zero and passes that
                    // code back. Channels earlier in the list keep the new mode, no delegate is
                    // registered and the scanner is not started.
                    var result = communicationChannel.SetScanMode(scanMode);
                    if (result != 0)
                    {
                        return result;
                    }
                }

                DevicesScanner.RegisterDelegate(sensorScanDelegate);
            }

            // This call is made after the lock has been released.
            DevicesScanner.Start();

            mLog.Debug("Start scan init OK.");
            return (int)CommunicationExitStatus.eDPAPIComLayer_OK;
        }

        /// <summary>
        /// Channels are released only when Stop reports true. ReleaseChannel still leaves open any
        /// channel that is connected, or any channel while the scanner is scanning.
        /// </summary>
        public void StopAdvertiserScan()
        {
            if (DevicesScanner.Stop())
            {
                ReleaseChannels();
            }
        }

        /// <summary>
        /// Because the method is async void, the caller regains control at the first await that has
        /// not finished. The later stop and release steps run only after every channel's
        /// DisconnectAllSensors has completed.
        /// </summary>
        public async void Exit()
        {
            mLog.Debug("Closing Dll");

            foreach (var communicationChannel in SupportedChannelsProvider.Channels)
            {
                communicationChannel.Notify -= Notify;
            }

            // The peripheral channel is detached separately because StartMobileScan may have
            // attached Notify to it outside the Channels list.
            var blePeripheralModeChannel = SupportedChannelsProvider.GetBlePeripheralModeChannel();
            if (blePeripheralModeChannel != null)
            {
                blePeripheralModeChannel.Notify -= Notify;
            }

            // This is the bitwise OR of all channel results, so the warning below fires if any
            // single channel failed.
            int result = await DisconnectAllSensors();

            if (result != 0)
            {
                mLog.Warning(@"Cannot disconnect all wired sensors completely. Result: {0}.", result);
            }

            StopAdvertiserScan();
            StopMobileScan();
            // This runs even when StopAdvertiserScan released nothing because Stop returned false.
            ReleaseChannels();

            mLog.Debug("Closing Dll finished. result={0}", result);
        }

        public int GetAvailComPorts(out List<AvailComPort> comPorts)
        {
            // Passes true, so the channel returns only ports it reports as available.
            return GetComPorts(out comPorts, true);
        }

        /// <summary>
        /// Only the Wired1 channel is consulted. If it is missing or is not com-port based,
        /// comPorts is null and notValidParameter is returned.
        /// </summary>
        public int GetComPorts(out List<AvailComPort> comPorts, bool onlyAvailable)
        {
            if (!(GetChannel(CommunicationType.Wired1) is IComPortBasedCommunicationChannel channel))
            {
                comPorts = null;
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            IList<ComPortProperties> comPortsProperties = channel.GetComPorts(onlyAvailable);

            comPorts = new List<AvailComPort>();
            
            foreach (var props in comPortsProperties)
            {
                // When the name is empty, a fallback is built from product name and port number.
                // For example, "Adapter" and port 3 give "Adapter (3)".
                var friendlyName = props.FriendlyName;

                if (string.IsNullOrEmpty(friendlyName))
                {
                    friendlyName = props.ProductName + @" (" + props.ComPortNumber + @")";
                }

                // When several ports share the same friendly name, the "(n)" port suffix is
                // removed. For example, "USB Serial (4)" becomes "USB Serial".
                if (comPortsProperties.Count(compProp => string.Equals(compProp.FriendlyName, props.FriendlyName)) > 1)
                {
                    // The count compares the raw FriendlyName values, not the fallback. For
                    // example, two ports with null names both get counts of 2, so "Adapter (3)" is
                    // reduced to "Adapter". Replace removes every "(3)" in the name, not just the
                    // last one.
                    friendlyName = friendlyName.Replace(string.Format(@"({0})", props.ComPortNumber), string.Empty).Trim();
                }

                // ComPortNumber is cast to int for the Port property.
                AvailComPort availComPort = new AvailComPort()
                {
                    ManufacturerName = props.ManufacturerName,
                    ProductName = props.ProductName,
                    FriendlyName = friendlyName,
                    Port = (int) props.ComPortNumber
                };

                comPorts.Add(availComPort);
            }

            return (int)CommunicationExitStatus.eDPAPIComLayer_OK;
        }

        /// <summary>
        /// Each com-port-based scanning handler is given the same list argument. ToList snapshots
        /// the handlers before they are assigned. The result is OK even when comPorts is null or no
        /// handler matches.
        /// </summary>
        public int SetSupportedComPorts(List<SupportedComPort> comPorts)
        {
            foreach (var comPortScanningHandler in SupportedChannelsProvider.ScanningHandlers.OfType<IComPortBasedScanningHandler>().ToList())
            {
                comPortScanningHandler.SupportedComPorts = comPorts;
            }

            return (int)CommunicationExitStatus.eDPAPIComLayer_OK;
        }

        /// <summary>
        /// The first registration wins. A second call returns false even for the same instance.
        /// Registering null succeeds but leaves the slot empty, so a later registration still
        /// succeeds.
        /// </summary>
        public bool RegisterForSensorConnectionEvents(ISensorConnectionDelegate clientInstance)
        {
            lock (lockObject)
            {
                if (mSensorConnectionDelegate != null)
                {
                    return false;
                }

                mSensorConnectionDelegate = clientInstance;
            }

            return true;
        }

        /// <summary>
        /// Returns false when nothing is registered, so a repeated unregister call reports failure.
        /// </summary>
        public bool UnregisterFromSensorConnectionEvents()
        {
            lock (lockObject)
            {
                if (mSensorConnectionDelegate == null)
                {
                    return false;
                }

                mSensorConnectionDelegate = null;
            }

            return true;
        }

        /// <summary>
        /// Channel connection states are refreshed before the sensor's channel is looked up. A
        /// sensor whose CommunicationType has no channel gives notValidParameter without any
        /// connect attempt.
        /// </summary>
        public async Task<int> ConnectToSensor(SensorScanData sensor)
        {
            DevicesScanner.UpdateChannelsConnectionState();

            var channel = GetChannel(sensor);
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            return await channel.ConnectToSensor(sensor);
        }

        public async Task<int> DisconnectFromSensor(SensorScanData sensor)
        {
            var channel = GetChannel(sensor);

            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            var result = await channel.DisconnectFromSensor(sensor);
            // Closes the channel afterwards, but only when the scanner is not scanning and the
            // channel reports no remaining connection. The disconnect result is returned whatever
            // the release does.
            ReleaseChannel(channel);

            return result;
        }

        /// <summary>
        /// Channels are disconnected one after another, not in parallel. The codes are combined
        /// with bitwise OR, so the result is 0 only if every channel returned 0. For example,
        /// results 2 and 4 give 6, which need not equal any single status.
        /// </summary>
        public async Task<int> DisconnectAllSensors()
        {
            var status = 0;

            foreach (var channel in SupportedChannelsProvider.Channels)
            {
                status |= await channel.DisconnectAllSensors();
            }

            return status;
        }

        /// <summary>
        /// A stopwatch is created only when debug logging is enabled, and stays null otherwise.
        /// When no channel matches, the method returns before the duration log line.
        /// </summary>
        public async Task<Tuple<int, byte[]>> ReadRegister(SensorScanData sensor, uint regAddr, uint length)
        {
            Stopwatch stopwatch = null;
            if (mLog.IsDebugEnabled())
            {
                stopwatch = Stopwatch.StartNew();
                stopwatch.Start();
                mLog.Debug("Start reading RegisterAddress: 0x" + regAddr.ToString());
            }

            var channel = GetChannel(sensor);

            if (channel == null)
            {
                return new Tuple<int, byte[]>((int)CommunicationExitStatus.eArcDev_notValidParameter, null);
            }

            var result = await channel.ReadRegister(sensor, regAddr, length);

            if (mLog.IsDebugEnabled())
            {
                stopwatch?.Stop();
                mLog.Debug("Reading register duration (ms): " + stopwatch?.Elapsed.TotalMilliseconds);
            }

            return result;
        }

        /// <summary>
        /// Uses the same timing pattern as ReadRegister. The channel's write result is returned
        /// unchanged.
        /// </summary>
        public async Task<int> WriteRegister(SensorScanData sensor, uint regAddress, byte[] regContent)
        {
            Stopwatch stopwatch = null;
            if (mLog.IsDebugEnabled())
            {
                stopwatch = Stopwatch.StartNew();
                stopwatch.Start();
                mLog.Debug(@"Start writing on RegisterAddress: 0x" + regAddress.ToString());
            }

            var channel = GetChannel(sensor);

            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            var result = await channel.WriteRegister(sensor, regAddress, regContent);

            if (mLog.IsDebugEnabled())
            {
                stopwatch?.Stop();
                mLog.Debug("Writing register duration (ms): " + stopwatch?.Elapsed.TotalMilliseconds);
            }

            return result;
        }

        /// <summary>
        /// Record data is read only through com-port-based channels. Any other channel type, or no
        /// channel at all, gives notValidParameter with null data.
        /// </summary>
        public async Task<Tuple<int, byte[]>> ReadRecordData(SensorScanData sensor)
        {
            if (!(GetChannel(sensor) is IComPortBasedCommunicationChannel channel))
            {
                return new Tuple<int, byte[]>((int)CommunicationExitStatus.eArcDev_notValidParameter, null);
            }

            return await channel.ReadRecordData(sensor);
        }

        /// <summary>
        /// Stops the advertiser scan, refreshes channel states and requires a BLE peripheral
        /// channel. A delegate that is already set means a session is active. The new delegate is
        /// stored before the channel starts, so state changes raised during the start reach it.
        /// </summary>
        public int StartMobileScan(string deviceName, IMobileConnectionDelegate clientInstance)
        {
            StopAdvertiserScan();
            DevicesScanner.UpdateChannelsConnectionState();

            var channel = SupportedChannelsProvider.GetBlePeripheralModeChannel();
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }
            
            lock (lockObject)
            {
                if (mMobileConnectionDelegate != null)
                {
                    mLog.Warning(@"Another scanning session is currently active: {0}.", CommunicationExitStatus.eDPAPIComLayer_alreadyRunning);
                    return (int)CommunicationExitStatus.eDPAPIComLayer_alreadyRunning;
                }

                mMobileConnectionDelegate = clientInstance;
            }

            // Notify is attached only when the peripheral channel is not the Bluetooth channel.
            // StopMobileScan applies the same check when it detaches, so attach and detach stay
            // paired.
            if(!channel.Equals(SupportedChannelsProvider.GetChannel(CommunicationType.Bluetooth)))
                channel.Notify += Notify;

            int result;

            try
            {
                result = channel.StartMobileScan(deviceName);

                if (result != 0)
                {
                    // On a non-zero start result, StopMobileScan clears the delegate and the
                    // handler. It does this only if the channel's own stop returns 0.
                    StopMobileScan();
                }
            }
            catch (Exception ex)
            {
                // A thrown exception is logged and the session is stopped. It is then reported as
                // assertFailed instead of being passed on.
                mLog.Error(ex, "");
                StopMobileScan();
                return (int)CommunicationExitStatus.eDPAPIComLayer_assertFailed;
            }

            return result;
        }

        public int ReadFromMobile(out byte[] data)
        {
            var channel = SupportedChannelsProvider.GetBlePeripheralModeChannel();

            if (channel != null)
            {
                // Blocks the calling thread until the asynchronous read finishes.
                var (code, resultData) = channel.ReadFromMobileAsync().GetAwaiter().GetResult();
                data = resultData;
                return code;
            }

            // With no peripheral channel there is nothing to read, so data is null.
            data = null;
            return (int)CommunicationExitStatus.eArcDev_notValidParameter;
        }

        public int WriteToMobile(byte[] data, bool expectedCallback)
        {
            var channel = SupportedChannelsProvider.GetBlePeripheralModeChannel();
            
            // When the channel is null, the null-conditional chain yields null and the fallback
            // gives notValidParameter.
            return channel?.WriteToMobileAsync(data, expectedCallback).GetAwaiter().GetResult()
                    ?? (int)CommunicationExitStatus.eArcDev_notValidParameter;
        }

        public int StopMobileScan()
        {
            var channel = SupportedChannelsProvider.GetBlePeripheralModeChannel();
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            // The delegate is cleared and the handler removed only when the channel reports 0.
            // Otherwise the delegate stays set, and StartMobileScan keeps answering
            // alreadyRunning.
            var result = channel.StopMobileScan();
            if (result == 0)
            {
                lock (lockObject)
                {
                    if(!channel.Equals(SupportedChannelsProvider.GetChannel(CommunicationType.Bluetooth)))
                        channel.Notify -= Notify;
                    mMobileConnectionDelegate = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Scanning is suspended for the whole validation. The finally block resumes it after early
        /// returns and after exceptions, including one thrown by SuspendScanning itself.
        /// </summary>
        public int ValidateSensorFwFile(SensorScanData sensor, string path, uint opLevel, uint opLevelPwd)
        {
            try
            {
                DevicesScanner.SuspendScanning();
                DevicesScanner.UpdateChannelsConnectionState();

                var channel = GetChannel(sensor);
                if (channel == null)
                {
                    return (int)CommunicationExitStatus.eArcDev_notValidParameter;
                }

                if (!(channel is ISensorFirmwareUpdater firmwareUpdater))
                {
                    return (int)CommunicationExitStatus.eArcDev_notSupported;
                }

                // The channel's current scan mode is passed along with the sensor and
                // operating-level arguments.
                return firmwareUpdater.ValidateSensorFwFile(channel.GetScanMode(), sensor, path, opLevel, opLevelPwd);
            }
            finally
            {
                DevicesScanner.ResumeScanning();
            }
        }

        /// <summary>
        /// Uses the same suspend and resume pattern as ValidateSensorFwFile. Here the progress
        /// callback is forwarded to the channel's firmware updater.
        /// </summary>
        public SensorFirmwareUpdateResult UpdateSensor(SensorScanData sensor, string path, uint opLevel, uint opLevelPwd, ProgressCallback progressCallback)
        {
            try
            {
                DevicesScanner.SuspendScanning();
                DevicesScanner.UpdateChannelsConnectionState();

                var channel = GetChannel(sensor);
                if (channel == null)
                {
                    return new SensorFirmwareUpdateResult((int)CommunicationExitStatus.eArcDev_notValidParameter);
                }

                if (!(channel is ISensorFirmwareUpdater firmwareUpdater))
                {
                    return new SensorFirmwareUpdateResult((int)CommunicationExitStatus.eArcDev_notSupported);
                }

                return firmwareUpdater.UpdateSensorFw(channel.GetScanMode(), sensor, path, opLevel, opLevelPwd, progressCallback);
            }
            finally
            {
                DevicesScanner.ResumeScanning();
            }
        }

        /// <summary>
        /// Runs a full scan on the Bluetooth and Zigbee channels and sorts the adapters it finds.
        /// Bluetooth and first-generation Zigbee adapters are never returned themselves. They only
        /// decide which wired candidates are kept.
        /// </summary>
        public int GetWirelessAdapters(out List<SensorScanData> adapters)
        {
            DevicesScanner.UpdateChannelsConnectionState();
            adapters = new List<SensorScanData>();

            int result;
            
            var (r, wirelessAdapters) = GetBluetoothAndZigbeeChannels();
            result = r;
            if (result != 0)
            {
                return result;
            }

            var legacyAdaptersList = new List<SensorScanData>();
            var sz2GWirelessAdaptersList = new List<SensorScanData>();

            foreach (var wirelessAdapter in wirelessAdapters)
            {
                switch (wirelessAdapter.CommunicationType)
                {
                    case CommunicationType.Bluetooth:
                        legacyAdaptersList.Add(wirelessAdapter);
                        continue;
                    case CommunicationType.Zigbee:
                        // A failed generation query just skips that adapter. The result variable
                        // is overwritten by the wired scan later, so such failures are not
                        // reported.
                        result = GetArcWiGeneration(wirelessAdapter, out var arcWiType);

                        if (result != 0)
                        {
                            continue;
                        }

                        // A Zigbee adapter of unknown or any other generation is dropped from both
                        // lists.
                        if (arcWiType == EArcWiType.eArcWiType_SZ1G)
                        {
                            legacyAdaptersList.Add(wirelessAdapter);
                        }
                        else if (arcWiType == EArcWiType.eArcWiType_SZ2G)
                        {
                            sz2GWirelessAdaptersList.Add(wirelessAdapter);
                        }

                        continue;
                    default:
                        // Any other communication type ends the call with an exception before
                        // anything has been added to adapters.
                        throw new NotSupportedException(@"Unsupported CommunicationType. Please contact support.");
                }
            }

            // Second-generation Zigbee adapters come first in the output, and the accepted wired
            // candidates follow.
            adapters.AddRange(sz2GWirelessAdaptersList);

            var (s, comPortsList) = GetWiredChannels();
            result = s;
            if (result != 0)
            {
                return result;
            }

            foreach (var candidate in comPortsList)
            {
                // A wired candidate is kept when some legacy adapter shares its CommunicationType.
                // Otherwise it is kept only if its channel reports a connected pivot.
                if (legacyAdaptersList.Find(wirelessAdapter => wirelessAdapter.CommunicationType == candidate.CommunicationType) == null)
                {
                    if (HasArcWiPivot(candidate))
                    {
                        adapters.Add(candidate);
                    }
                }
                else
                {
                    adapters.Add(candidate);
                }
            }

            // When this line is reached, result holds the wired scan status, which is 0.
            return result;
        }

        /// <summary>
        /// Unlike the sensor firmware methods, this one does not suspend scanning.
        /// </summary>
        public int ValidateWirelessAdapterFwFile(SensorScanData sensor, string path)
        {
            var channel = GetChannel(sensor);
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            if (!(channel is IWirelessAdapterFirmwareUpdater firmwareUpdater))
            {
                return (int)CommunicationExitStatus.eArcDev_notSupported;
            }

            return firmwareUpdater.ValidateWirelessAdapterFwFile(channel.GetScanMode(), sensor, path);
        }

        /// <summary>
        /// Scanning is not suspended here either, and the progress callback goes straight to the
        /// channel's updater.
        /// </summary>
        public int UpdateWirelessAdapter(SensorScanData sensor, string path, ProgressCallback progressCallback)
        {
            var channel = GetChannel(sensor);
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            if (!(channel is IWirelessAdapterFirmwareUpdater firmwareUpdater))
            {
                return (int)CommunicationExitStatus.eArcDev_notSupported;
            }

            return firmwareUpdater.UpdateWirelessAdapterFw(channel.GetScanMode(), sensor, path, progressCallback);
        }

        /// <summary>
        /// Channel states are refreshed first so the Bluetooth channel reports current
        /// availability. The out value comes from the channel itself.
        /// </summary>
        public int IsBluetoothConnectionActive(out bool connected)
        {
            DevicesScanner.UpdateChannelsConnectionState();

            var channel = GetChannel(CommunicationType.Bluetooth);
            if (channel == null)
            {
                connected = false;
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            return channel.IsCommunicationAvailable(out connected);
        }

        /// <summary>
        /// The Bluetooth channel must also implement IDeviceFirmwareUpdater, or notSupported is
        /// returned.
        /// </summary>
        public int ValidateBluetoothDeviceFwFile(string path)
        {
            var channel = GetChannel(CommunicationType.Bluetooth);
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            if (!(channel is IDeviceFirmwareUpdater firmwareUpdater))
            {
                return (int)CommunicationExitStatus.eArcDev_notSupported;
            }

            return firmwareUpdater.ValidateDeviceFwFile(path);
        }

        /// <summary>
        /// Uses the same lookup and capability check as the validation above. The firmware file is
        /// then written to the device.
        /// </summary>
        public int UpdateBluetoothDongle(string path, ProgressCallback progressCallback)
        {
            var channel = GetChannel(CommunicationType.Bluetooth);
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            if (!(channel is IDeviceFirmwareUpdater firmwareUpdater))
            {
                return (int)CommunicationExitStatus.eArcDev_notSupported;
            }

            return firmwareUpdater.UpdateDeviceFwFromFile(path, progressCallback);
        }

        /// <summary>
        /// Works like IsBluetoothConnectionActive, but for the Zigbee channel.
        /// </summary>
        public int IsZigbeeCommunicationAvailable(out bool connected)
        {
            DevicesScanner.UpdateChannelsConnectionState();

            var channel = GetChannel(CommunicationType.Zigbee);
            if (channel == null)
            {
                connected = false;
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            return channel.IsCommunicationAvailable(out connected);
        }

        /// <summary>
        /// The Zigbee channel must implement IDeviceFirmwareUpdater for validation to take place.
        /// </summary>
        public int ValidateZigbeeDongleFwFile(string path)
        {
            var channel = GetChannel(CommunicationType.Zigbee);
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            if (!(channel is IDeviceFirmwareUpdater firmwareUpdater))
            {
                return (int)CommunicationExitStatus.eArcDev_notSupported;
            }

            return firmwareUpdater.ValidateDeviceFwFile(path);
        }

        public int UpdateZigbeeDongle(string path, ProgressCallback progressCallback)
        {
            var channel = GetChannel(CommunicationType.Zigbee);
            if (channel == null)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            if (!(channel is IDeviceFirmwareUpdater firmwareUpdater))
            {
                return (int)CommunicationExitStatus.eArcDev_notSupported;
            }

            return firmwareUpdater.UpdateDeviceFwFromFile(path, progressCallback);
        }

        /// <summary>
        /// features is null both when no Bluetooth channel exists and when that channel is not an
        /// IBluetoothCommunicationChannel.
        /// </summary>
        public int GetSupportedBluetoothFeatures(out List<BluetoothFeature> features)
        {
            DevicesScanner.UpdateChannelsConnectionState();

            var channel = GetChannel(CommunicationType.Bluetooth) as IBluetoothCommunicationChannel;
            if (channel == null)
            {
                features = null;
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }

            return channel.GetSupportedBluetoothFeatures(out features);
        }

        /// <summary>
        /// Null arguments and AdvancedDongleAvailable are ignored. The casts rely on each
        /// notification type arriving with its matching event-args subclass. Any other type throws
        /// back into the channel that raised the event.
        /// </summary>
        private void Notify(object sender, NotificationEventArgs e)
        {
            switch (e?.NotificationType)
            {
                case null:
                    break;

                case NotificationType.AdvancedDongleAvailable:
                    break;

                case NotificationType.SensorConnectionStateChanged:
                    var connectionStateEventArgs = (ConnectionStateChangedEventArgs)e;
                    SensorConnectionStateChanged(connectionStateEventArgs.Sensor, connectionStateEventArgs.ConnectionState);
                    break;

                case NotificationType.MobileConnectionStateChanged:
                    var mobileConnectionEventArgs = (MobileConnectionStateChangedEventArgs)e;
                    MobileConnectionStateChanged(mobileConnectionEventArgs.ConnectionState);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Leaves every channel open while the scanner is scanning, and leaves a channel open while
        /// it still has a connection. Otherwise it closes the channel.
        /// </summary>
        private void ReleaseChannel(ICommunicationChannel channel)
        {
            if (DevicesScanner.IsScanning)
            {
                return;
            }

            if (channel.IsConnected())
            {
                return;
            }

            channel.CloseCommunication();
        }

        private void ReleaseChannels()
        {
            foreach (var channel in SupportedChannelsProvider.Channels)
            {
                ReleaseChannel(channel);
            }
        }

        private ICommunicationChannel GetChannel(CommunicationType communicationType)
        {
            return SupportedChannelsProvider.GetChannel(communicationType);
        }

        /// <summary>
        /// Filters Channels by type. The result keeps the provider's order, and types with no
        /// channel are left out.
        /// </summary>
        private List<ICommunicationChannel> GetChannel(ISet<CommunicationType> communicationTypes)
        {
            var channelsList = new List<ICommunicationChannel>(communicationTypes.Count);

            foreach (var channel in SupportedChannelsProvider.Channels)
            {
                if (communicationTypes.Contains(channel.GetCommunicationType()))
                {
                    channelsList.Add(channel);
                }
            }

            return channelsList;
        }

        /// <summary>
        /// Callers must pass a non-null sensor, since its CommunicationType is read directly.
        /// </summary>
        private ICommunicationChannel GetChannel(SensorScanData sensor)
        {
            return GetChannel(sensor.CommunicationType);
        }

        private Tuple<int, List<SensorScanData>> GetBluetoothAndZigbeeChannels()
        {
            var wirelessChannels = GetChannel(new HashSet<CommunicationType>()
            {
                CommunicationType.Bluetooth,
                CommunicationType.Zigbee
            });

            return GetChannels(wirelessChannels);
        }

        private Tuple<int, List<SensorScanData>> GetWiredChannels()
        {
            var wiredChannels = GetChannel(new HashSet<CommunicationType>()
            {
                CommunicationType.Wired1,
                CommunicationType.Wired2,
                CommunicationType.Wired3,
                CommunicationType.Wired4,
                CommunicationType.Wired5,
                CommunicationType.Wired6,
            });

            return GetChannels(wiredChannels);
        }

        /// <summary>
        /// The scanner's status is passed through, and a null device list becomes an empty one.
        /// Callers can therefore iterate it even when the status is non-zero.
        /// </summary>
        private Tuple<int, List<SensorScanData>> GetChannels(IList<ICommunicationChannel> requestedChannels)
        {
            var devices = new List<SensorScanData>();

            var res = DevicesScanner.FullScanDevices(requestedChannels);

            int result = res.Item1;

            if (res.Item2 != null)
            {
                devices.AddRange(res.Item2);
            }

            return new Tuple<int, List<SensorScanData>>(result, devices);
        }

        /// <summary>
        /// arcWiType stays unknown unless a Zigbee channel answers. Any other channel type gives
        /// notValidParameter.
        /// </summary>
        private int GetArcWiGeneration(SensorScanData adapter, out EArcWiType arcWiType)
        {
            arcWiType = EArcWiType.eArcWiType_unknown;

            if (GetChannel(adapter) is IZigbeeCommunicationChannel channel)
            {
                return channel.GetArcWiGeneration(adapter, out arcWiType);
            }

            return (int)CommunicationExitStatus.eArcDev_notValidParameter;
        }

        /// <summary>
        /// Returns false when the sensor's channel is not an IRs485CommChannel, so such wired
        /// candidates are dropped.
        /// </summary>
        private bool HasArcWiPivot(SensorScanData wiredSensor)
        {
            if (!(GetChannel(wiredSensor) is IRs485CommChannel channel))
            {
                return false;
            }

            return channel.HasArcWiPivotConnected(wiredSensor);
        }
    }
}
