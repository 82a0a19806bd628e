using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.Uwp.Fw;
using Arc.Communication.Uwp.Interface;
using Arc.Communication.Uwp.Watchers;

namespace Arc.Communication.Uwp.Ble
{
    /// <summary>
    /// The PC as BLE central: it listens to the sensors' advertisements and connects to a sensor as GATT
    /// client to read and write its registers. Sensors are known by their radio address (the scan data's
    /// RfAddress); a sensor has to have advertised before it can be connected.
    /// </summary>
    public class UwpBleCentralModeChannel : ICommunicationChannel, IScanningHandler, ICommunicationChannelNotifications,
        IBluetoothCommunicationChannel, ISensorFirmwareUpdater
    {
        private const int BLE_ERROR_DEVICE_NOT_FOUND = 106;

        /// <summary>
        /// The Windows stack pairs itself, so the encrypted characteristics can be used as well as the plain ones.
        /// </summary>
        private static readonly List<BluetoothFeature> SupportedEncryption = new List<BluetoothFeature>
        {
            BluetoothFeature.Unencrypted, BluetoothFeature.EncryptedArcWi, BluetoothFeature.EncryptedArcWi3G
        };

        private readonly ILoggingFactory _loggingFactory;
        private readonly ILoggingAdapter _logger;
        private readonly SensorRegistry _registry;
        private readonly IAdvertisementWatcher _watcher;
        private SensorScanMode _scanMode = SensorScanMode.GetDefaultManualScanMode();

        public UwpBleCentralModeChannel(ILoggingFactory loggingFactory)
        {
            _loggingFactory = loggingFactory;
            _logger = loggingFactory.GetLoggingAdapter(GetType());
            _registry = new SensorRegistry(loggingFactory);
            _watcher = new SensorAdvertisementWatcher(_registry, SupportedEncryption, loggingFactory);
        }

        public event EventHandler<NotificationEventArgs> Notify;

        #region IScanningHandler

        public void StartScanning()
        {
            if (BluetoothInstance.GetAdapter(_loggingFactory) == null)
            {
                _logger.Warning("No Bluetooth adapter: BLE sensors are not scanned");
                return;
            }

            _watcher.Start();
        }

        public void StopScanning()
        {
            _watcher.Stop();
        }

        /// <summary>
        /// The radio has no channels whose state could change; a lost sensor link is reported by the sensor.
        /// </summary>
        public void UpdateChannelsConnectionState()
        {
        }

        #endregion

        #region ICommunicationChannel

        public CommunicationType GetCommunicationType()
        {
            return CommunicationType.Ble_Central;
        }

        public int SetScanMode(SensorScanMode scanMode)
        {
            _scanMode = scanMode;
            return 0;
        }

        public SensorScanMode GetScanMode()
        {
            return _scanMode;
        }

        /// <summary>
        /// The sensors whose advertisements are complete since the last scan; their reception starts over.
        /// Without an adapter the scan is empty, so the other channels' sensors are still listed.
        /// </summary>
        public Tuple<int, List<SensorScanData>> ScanSensors()
        {
            var found = new List<SensorScanData>();
            if (BluetoothInstance.GetAdapter(_loggingFactory) == null)
            {
                return new Tuple<int, List<SensorScanData>>(0, found);
            }

            lock (_registry)
            {
                foreach (var scanData in _registry.GetSensors(null).Select(s => s.GetScanData()).Where(d => d != null && d.ScanDataComplete()))
                {
                    scanData.ResetScanDataReception();
                    found.Add(scanData);
                }
            }

            return new Tuple<int, List<SensorScanData>>(0, found);
        }

        public Tuple<int, List<SensorScanData>> FullScanSensors(SensorScanMode scanMode)
        {
            return ScanSensors();
        }

        public async Task<int> ConnectToSensor(SensorScanData sensor)
        {
            var bleSensor = FindSensor(sensor);
            if (bleSensor == null)
            {
                return BLE_ERROR_DEVICE_NOT_FOUND;
            }

            if (bleSensor.IsConnected())
            {
                return 0;
            }

            bleSensor.Notify = (sender, args) => Notify?.Invoke(this, args);
            var result = await bleSensor.Connect(true);
            if (result != 0)
            {
                _logger.Warning("Connecting to the BLE sensor failed: {0}", result);
                bleSensor.Disconnect();
            }

            return result;
        }

        public Task<int> DisconnectFromSensor(SensorScanData sensor)
        {
            var bleSensor = FindSensor(sensor);
            return Task.FromResult(bleSensor == null ? BLE_ERROR_DEVICE_NOT_FOUND : bleSensor.Disconnect());
        }

        public Task<int> DisconnectAllSensors()
        {
            var status = 0;
            foreach (var bleSensor in Sensors().Where(s => s.IsConnected()))
            {
                status |= bleSensor.Disconnect();
            }

            return Task.FromResult(status);
        }

        public async Task<Tuple<int, byte[]>> ReadRegister(SensorScanData sensor, uint regAddr, uint length)
        {
            var bleSensor = FindSensor(sensor);
            if (bleSensor == null)
            {
                return new Tuple<int, byte[]>(BLE_ERROR_DEVICE_NOT_FOUND, null);
            }

            return await bleSensor.ReadRegister(regAddr, length);
        }

        public async Task<int> WriteRegister(SensorScanData sensor, uint regAddr, byte[] regContent)
        {
            var bleSensor = FindSensor(sensor);
            if (bleSensor == null)
            {
                return BLE_ERROR_DEVICE_NOT_FOUND;
            }

            return await bleSensor.WriteRegister(regAddr, regContent);
        }

        public bool IsConnected()
        {
            return Sensors().Any(s => s.IsConnected());
        }

        public bool IsConnected(SensorScanData sensor)
        {
            var bleSensor = FindSensor(sensor);
            return bleSensor != null && bleSensor.ScanDataFacade.IsConnected(sensor) && bleSensor.IsConnected();
        }

        public void CloseCommunication()
        {
            _watcher.Stop();
        }

        public bool IsCommunicationAvailable()
        {
            return BluetoothInstance.GetAdapter(_loggingFactory) != null;
        }

        public int IsCommunicationAvailable(out bool available)
        {
            available = IsCommunicationAvailable();
            return 0;
        }

        #endregion

        #region IBluetoothCommunicationChannel

        public int GetSupportedBluetoothFeatures(out List<BluetoothFeature> features)
        {
            features = new List<BluetoothFeature>(SupportedEncryption);
            return 0;
        }

        #endregion

        #region ISensorFirmwareUpdater

        public int ValidateSensorFwFile(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd)
        {
            return ExecuteFwOperation(true, sensor, path, opLevel, opLevelPwd, null).Result;
        }

        public SensorFirmwareUpdateResult UpdateSensorFw(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd,
            ProgressCallback progressCallback)
        {
            return ExecuteFwOperation(false, sensor, path, opLevel, opLevelPwd, progressCallback);
        }

        /// <summary>
        /// Runs SensorFwUpdater (validate only, or flash) on a sensor that is not connected; operator level 1 or 2
        /// is sent as OP1 or OP2.
        /// </summary>
        private SensorFirmwareUpdateResult ExecuteFwOperation(bool onlyValidate, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd,
            ProgressCallback progressCallback)
        {
            var bleSensor = FindSensor(sensor);
            if (bleSensor == null)
            {
                return new SensorFirmwareUpdateResult(BLE_ERROR_DEVICE_NOT_FOUND);
            }

            var result = OperatorLevelUtils.ConvertOpLevel(opLevel, out var operatorLevel);
            if (result != 0)
            {
                return new SensorFirmwareUpdateResult(result);
            }

            var updater = new SensorFwUpdater(bleSensor, new FwFileHandler(), _loggingFactory);
            return Task.Run(() => updater.ExecuteFwOperation(onlyValidate, path, operatorLevel, opLevelPwd, progressCallback)).GetAwaiter().GetResult();
        }

        #endregion

        private Sensor FindSensor(SensorScanData sensor)
        {
            if (sensor?.RfAddress == null || sensor.RfAddress.Length < 8)
            {
                return null;
            }

            lock (_registry)
            {
                return _registry.FindSensor(sensor.RfAddress.ByteArrayToULong(0));
            }
        }

        private List<Sensor> Sensors()
        {
            lock (_registry)
            {
                return _registry.GetSensors(null);
            }
        }
    }
}
