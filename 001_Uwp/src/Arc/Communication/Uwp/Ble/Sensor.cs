using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

using Arc.Common.Interfaces;

using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;

namespace Arc.Communication.Uwp.Ble
{
    /// <summary>
    /// Represents the BLE Sensor or BLE HOI device
    /// </summary>
    public partial class Sensor : QuasavelDevice, ISensor
    {
        #region Private Fields

        /// <summary>
        /// Service and Characteristic UUIDs
        /// </summary>
        private static readonly Guid SERVICE_UUID = Guid.Parse(Constants.BleSensorService);
        private static readonly Guid SEND_CHARACTERISTIC_UUID = Guid.Parse(Constants.BleSensorNotifySendCharacteristic);
        private static readonly Guid RECEIVE_CHARACTERISTIC_UUID = Guid.Parse(Constants.BleSensorNotifyReceiveCharacteristic);
        /// <summary>
        /// These characteristic UUIDs are used when encrypted characteristics are allowed, and
        /// finding either of them after setup triggers PairDeviceAsync.
        /// </summary>
        private static readonly Guid ARCWI_SEND_CHARACTERISTIC_UUID_V20 = Guid.Parse(Constants.BleSensorNotifySendCharacteristicOld);
        private static readonly Guid ARCWI_RECEIVE_CHARACTERISTIC_UUID_V20 = Guid.Parse(Constants.BleSensorNotifyReceiveCharacteristicOld);

        /// <summary>
        /// First byte of each command and response. ReadRegister treats READ_REGISTER_REQUEST as
        /// the success code of a read reply, and WriteRegister treats READ_REGISTER_RESPONSE as the
        /// success code of a write reply.
        /// </summary>
        private static readonly byte SENSOR_COMMAND_CODE_READ_REGISTER_REQUEST = 0x00;
        private static readonly byte SENSOR_COMMAND_CODE_READ_REGISTER_RESPONSE = 0x10;
        private static readonly byte SENSOR_COMMAND_CODE_WRITE_REGISTER_REQUEST = 0x20;
        private static readonly byte SENSOR_COMMAND_CODE_WRITE_REGISTER_RESPONSE = 0x30;
        private static readonly byte SENSOR_COMMAND_CODE_READ_CONFIG_REQUEST = 0x50;
        private static readonly byte SENSOR_COMMAND_CODE_READ_CONFIG_CONFIRM = 0x6A;
        /// <summary>
        /// Compared against byte 4 of a reply whose first byte is one of the write-register codes,
        /// and only when the reply has at least 5 bytes.
        /// </summary>
        private static readonly byte SENSOR_COMMAND_ERROR_CODE_BLE_WRITE_NOT_ALLOWED = 0x06;

        /// <summary>
        /// Milliseconds passed to Thread.Sleep before the receive characteristic is read in polled
        /// mode.
        /// </summary>
        private static readonly int RFID_TAG_REQUIRED_DELAY_TIME = 60;
        /// <summary>
        /// Milliseconds SendData waits on a slot's SyncEvent in notification mode before it gives
        /// up.
        /// </summary>
        private static readonly ushort WAITING_TIME_FOR_INDICATION = 500;

        /// <summary>
        /// Status codes returned as Item1 of the result tuples; zero means success and every other
        /// value is a failure.
        /// </summary>
        private const int BLE_SUCCESS = 0;
        private const int BLE_ERROR_DEVICE_NOT_FOUND = 106;
        private const int BLE_ERROR_DEVICE_NOT_CONNECTED = 108;
        private const int BLE_ERROR_CONFIG_READ_FAILED = 111;
        private const int BLE_ERROR_INVALID_RESPONSE = 112;
        private const int BLE_ERROR_REGISTER_WRITE_FAILED = 115;
        private const int BLE_ERROR_REGISTER_READ_FAILED = 116;
        private const int BLE_ERROR_WRITE_PROTECTED = 130;

        /// <summary>
        /// Stays null until SetBleSupportedEncryption is called. AssignCharacteristics calls
        /// Contains on it, so a null list throws during setup and GetServicesCharacteristics
        /// reports BLE_ERROR_DEVICE_NOT_FOUND.
        /// </summary>
        private List<BluetoothFeature> _availableBleEncryptions;
        private GattCharacteristic _receiveCharacteristic;
        private GattDeviceService _service;
        private bool _supportNotifications;
        private GattCharacteristic _sendCharacteristic;
        /// <summary>
        /// Pending response slots in send order. SendData enqueues them and
        /// GattCharacteristic_ValueChanged dequeues them, both under _lockObject, so each
        /// notification completes the oldest waiting request.
        /// </summary>
        private readonly Queue<ReceivedData> _receivedData = new Queue<ReceivedData>();
        /// <summary>
        /// Guards _receivedData and the connection check in IsConnected, because notification
        /// callbacks run on a different thread from the sending code.
        /// </summary>
        private readonly object _lockObject = new object();

        #endregion

        #region Public Properties

        /// <summary>
        /// The property is write-only. Setting it overrides what GetServicesCharacteristics
        /// detected. If it is set to true while no ValueChanged handler is registered, nothing
        /// dequeues the slots, so every wait in SendData runs to its timeout.
        /// </summary>
        public bool SupportNotifications
        {
            set
            {
                _supportNotifications = value;
            }
        }

        /// <summary>
        /// Fixed at 15 for every device.
        /// </summary>
        public int WaitingTimeAfterRestart => 15;

        #endregion

        #region Public Constructors

        public Sensor(ulong rfAddress, ILoggingFactory loggingFactory)
            : base(rfAddress, loggingFactory)
        {
            // Scan data is keyed by the same RF address given to the base device.
            ScanDataFacade = new UwpSensorScanDataFacade(rfAddress);
        }

        #endregion

        #region Public Methods & Functions

        public readonly UwpSensorScanDataFacade ScanDataFacade;

        public override UwpSensorScanData GetScanData()
        {
            // Parse writes newly received advertiser-format replies into this same facade object,
            // so the returned data can change while connected.
            return ScanDataFacade.GetSensorScanData();
        }

        public void SetBleSupportedEncryption(List<BluetoothFeature> bleSupportedEncryptions)
        {
            // Stores the caller's list reference. AssignCharacteristics reads it on every setup,
            // so this must be called before GetServicesCharacteristics.
            _availableBleEncryptions = bleSupportedEncryptions;
        }

        public override bool IsConnected()
        {
            lock (_lockObject)
            {
                // All four parts are needed: the base connection plus the service and both
                // characteristics that only a completed GetServicesCharacteristics sets.
                return base.IsConnected() &&
                       _service != null &&
                       _sendCharacteristic != null &&
                       _receiveCharacteristic != null;
            }
        }

        /// <summary>
        ///     Read
        /// </summary>
        public async Task<Tuple<int, byte[]>> ReadRegister(uint regAddress, uint length)
        {
            // Reads a register and returns the status code with the data bytes, which come after
            // the 3-byte header of the reply. Addresses that count as production data go through
            // the read-config command instead.
            try
            {
                // Read before the connection check because the flag chooses both the
                // production-data field mapping and whether the V200-to-V210 conversion is
                // applied.
                var isArcWi3G = ScanDataFacade.IsArcWi3G();

                if (!IsConnected())
                {
                    return new Tuple<int, byte[]>(BLE_ERROR_DEVICE_NOT_CONNECTED, null);
                }

                byte[] commandOrResponse;

                // Production data registers never use the register command; the register address
                // is mapped to a field number and read by ReadArcWiProductionDataRegister.
                if (ArcWiAdapterUtils.IsArcWiProductionDataRegister(regAddress))
                {
                    var fieldNumber =
                        ArcWiAdapterUtils.GetArcWiProductionDataFieldNumber(regAddress, isArcWi3G);
                    return await ReadArcWiProductionDataRegister(fieldNumber);
                }

                var command = GetReadRegisterCommand(regAddress, length);

                // SendData returns either a status with the parsed bytes, or the failure code
                // given here with null bytes.
                var readCommandResult = await SendData(command, BLE_ERROR_REGISTER_READ_FAILED);

                var errorCode = readCommandResult.Item1;
                commandOrResponse = readCommandResult.Item2;

                // A null payload means SendData already put a failure code in Item1, so its tuple
                // is returned as it is.
                if (commandOrResponse == null)
                {
                    return readCommandResult;
                }

                // A reply needs at least the command byte and the two address bytes before any of
                // it can be checked.
                if (commandOrResponse.Length < 3)
                {
                    Logger.Warning("Read register response is too short. RegAddress: {0}, Response length: {1}",
                        regAddress, commandOrResponse.Length);
                    return new Tuple<int, byte[]>(BLE_ERROR_REGISTER_READ_FAILED, commandOrResponse);
                }

                if (errorCode != BLE_SUCCESS)
                {
                    return new Tuple<int, byte[]>(errorCode, commandOrResponse);
                }

                var sensorCommandCode = commandOrResponse[0];
                // The device echoes the address minus one, so one is added back. Example: reading
                // 2090 sends 2089, and an echo of 2089 becomes 2090, which matches. The ushort
                // cast means request addresses above 65536 can never match and always fail here.
                var regAddressResponse = (ushort)(Helper.ByteArrayToUShort(commandOrResponse, 1) + 1);

                if (regAddress != regAddressResponse)
                {
                    Logger.Warning("Read register response has another address. RegAddress: {0}, Response RegAddress: {1}",
                        regAddress, regAddressResponse);
                    return new Tuple<int, byte[]>(BLE_ERROR_REGISTER_READ_FAILED, commandOrResponse);
                }

                // Set only for a reply of at least 5 bytes whose first byte is a write-register
                // code and whose byte 4 is the write-not-allowed code.
                var isWriteNotAllowed = false;

                if (commandOrResponse.Length >= 5)
                {
                    if (sensorCommandCode == SENSOR_COMMAND_CODE_WRITE_REGISTER_REQUEST ||
                        sensorCommandCode == SENSOR_COMMAND_CODE_WRITE_REGISTER_RESPONSE)
                    {
                        isWriteNotAllowed = commandOrResponse[4] == SENSOR_COMMAND_ERROR_CODE_BLE_WRITE_NOT_ALLOWED;
                    }
                }

                byte[] receivedData = null;

                // A reply starting with READ_REGISTER_REQUEST is the successful read; the data is
                // everything after byte 2. Example: a 7-byte reply yields 4 data bytes.
                if (sensorCommandCode == SENSOR_COMMAND_CODE_READ_REGISTER_REQUEST)
                {
                    receivedData = new byte[commandOrResponse.Length - 3];
                    Buffer.BlockCopy(commandOrResponse, 3, receivedData, 0, receivedData.Length);
                    // Only devices that are not 3G get their data run through
                    // ConvertV200CommandsToV210Commands, which changes it only for the register
                    // addresses listed there.
                    receivedData = isArcWi3G
                        ? receivedData
                        : ConvertV200CommandsToV210Commands(regAddress, receivedData);
                    errorCode = BLE_SUCCESS;
                }
                else if (sensorCommandCode == SENSOR_COMMAND_CODE_WRITE_REGISTER_REQUEST && isWriteNotAllowed)
                {
                    // Only a WRITE_REGISTER_REQUEST header with the write-not-allowed byte maps to
                    // write-protected here; a WRITE_REGISTER_RESPONSE header with that byte falls
                    // to the invalid-response branch.
                    errorCode = BLE_ERROR_WRITE_PROTECTED;
                }
                else
                {
                    // In both error branches receivedData stays null, so callers get no bytes with
                    // a non-zero code.
                    errorCode = BLE_ERROR_INVALID_RESPONSE;
                }

                return new Tuple<int, byte[]>(errorCode, receivedData);
            }
            catch (Exception e)
            {
                this.Logger.Error(e, "Sensor.ReadRegister failed. RegAddress: " + regAddress);
                // The connection is dropped before the exception is rethrown, so the next call
                // returns BLE_ERROR_DEVICE_NOT_CONNECTED until setup runs again.
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// The parameter holds the field number computed by ReadRegister, not a register address.
        /// </summary>
        private async Task<Tuple<int, byte[]>> ReadArcWiProductionDataRegister(uint regAddress)
        {
            try
            {
                if (!IsConnected())
                {
                    return new Tuple<int, byte[]>(BLE_ERROR_DEVICE_NOT_CONNECTED, null);
                }

                // The command carries only the low byte of the field number, so numbers above 255
                // wrap around.
                var command = GetReadConfigRequestCommand(regAddress);

                var getConfigReadResult = await SendData(command, BLE_ERROR_REGISTER_READ_FAILED);

                var readConfigResult = getConfigReadResult.Item1;
                var commandOrResponse = getConfigReadResult.Item2;

                // A missing or short payload is forced to a failure code, which the check below
                // then reports.
                if (commandOrResponse == null ||
                    commandOrResponse.Length < 3)
                {
                    readConfigResult = BLE_ERROR_REGISTER_READ_FAILED;
                }

                // Returns the SendData tuple unchanged, not readConfigResult.
                if (readConfigResult != BLE_SUCCESS)
                {
                    return getConfigReadResult;
                }

                // Both header bytes are read here, which is safe because the length check above
                // guarantees at least 3 bytes.
                var sensorCommandCode1 = commandOrResponse[0];
                var sensorCommandCode2 = commandOrResponse[1];
                byte[] receivedData = null;

                // The response starts with the request and confirm codes echoed back, then a
                // status byte, then the data. Any other header leaves receivedData null and is
                // reported as BLE_ERROR_INVALID_RESPONSE.
                if (sensorCommandCode1 == SENSOR_COMMAND_CODE_READ_CONFIG_REQUEST &&
                    sensorCommandCode2 == SENSOR_COMMAND_CODE_READ_CONFIG_CONFIRM)
                {
                    // Byte 2 is a status byte. It decides only whether the data is converted; it
                    // is never reported as an error code.
                    var errorCode = commandOrResponse[2];
                    receivedData = new byte[commandOrResponse.Length - 3];
                    Buffer.BlockCopy(commandOrResponse,
                        3, receivedData, 0,
                        receivedData.Length);

                    // Status values 1 to 12 and 14 to 17 mark data that must go through
                    // Helper.ExchangeByteArrayOneByOne. Any other status leaves the data untouched
                    // and still counts as success.
                    var isPhThermometerData =
                        errorCode >= 1 &&
                        errorCode <= 12;

                    var isAmbientTemperatureData =
                        errorCode >= 14 &&
                        errorCode <= 17;

                    var shouldConvertArcWiSensorData = isPhThermometerData || isAmbientTemperatureData;

                    if (shouldConvertArcWiSensorData)
                    {
                        // Conversion works on the whole array and needs an even length. Example:
                        // status 5 with 4 data bytes is converted; status 5 with 3 data bytes
                        // gives null and BLE_ERROR_CONFIG_READ_FAILED.
                        if (receivedData.Length % 2 == 0)
                        {
                            receivedData = Helper.ExchangeByteArrayOneByOne(
                                receivedData,
                                0,
                                receivedData.Length);
                        }
                        else
                        {
                            receivedData = null;
                        }
                    }

                    // receivedData is null here only when conversion rejected an odd-length
                    // payload.
                    readConfigResult = receivedData == null
                        ? BLE_ERROR_CONFIG_READ_FAILED
                        : BLE_SUCCESS;
                }
                else
                {
                    // The header did not echo the request and confirm codes, so no data is
                    // returned.
                    readConfigResult = BLE_ERROR_INVALID_RESPONSE;
                }

                return new Tuple<int, byte[]>(readConfigResult, receivedData);
            }
            catch (Exception e)
            {
                this.Logger.Error(e, "Sensor.ReadArcWiProductionDataRegister failed.");
                // Like the other register calls, an exception disconnects the device and is
                // rethrown to the caller.
                Disconnect();
                throw;
            }
        }

        /// <summary>
        ///     Write
        /// </summary>
        public async Task<int> WriteRegister(uint regAddress, byte[] data, bool ignoreResult = false)
        {
            // Writes data to a register and checks the reply that echoes the address. With
            // ignoreResult the write is sent without waiting for a reply, and success means only
            // that the GATT write itself succeeded.
            try
            {
                if (!IsConnected())
                {
                    return BLE_ERROR_DEVICE_NOT_CONNECTED;
                }

                var request = GetWriteRegisterCommand(regAddress, data);
                // ignoreResult is passed on as ignoreResponse, so SendData neither queues a slot
                // nor reads the receive characteristic.
                var writeResult = await SendData(request, BLE_ERROR_REGISTER_WRITE_FAILED, ignoreResult);

                if (writeResult.Item1 != BLE_SUCCESS)
                {
                    return writeResult.Item1;
                }
                
                // With no reply requested the payload is null, so the validation below must be
                // skipped.
                if (ignoreResult)
                {
                    return BLE_SUCCESS;
                }

                var readData = writeResult.Item2;

                if (readData == null)
                {
                    return BLE_ERROR_REGISTER_WRITE_FAILED;
                }

                if (readData.Length < 3)
                {
                    return BLE_ERROR_REGISTER_WRITE_FAILED;
                }

                var sensorCommandCode = readData[0];
                // The address is echoed minus one, the same as in ReadRegister. Example: a write
                // to 2090 expects an echo of 2089.
                var regAddressResponse = (ushort)(Helper.ByteArrayToUShort(readData, 1) + 1);

                if (regAddress != regAddressResponse)
                {
                    return BLE_ERROR_REGISTER_WRITE_FAILED;
                }

                // Computed for either write-register code, but only the WRITE_REGISTER_RESPONSE
                // case uses it below.
                bool isWriteNotAllowed = false;

                if (readData.Length >= 5)
                {
                    if (sensorCommandCode == SENSOR_COMMAND_CODE_WRITE_REGISTER_REQUEST ||
                        sensorCommandCode == SENSOR_COMMAND_CODE_WRITE_REGISTER_RESPONSE)
                    {
                        isWriteNotAllowed = readData[4] == SENSOR_COMMAND_ERROR_CODE_BLE_WRITE_NOT_ALLOWED;
                    }
                }

                // READ_REGISTER_RESPONSE as the first byte means success, the value that
                // GetWriteRegisterCommand also puts in the command. WRITE_REGISTER_RESPONSE
                // together with the write-not-allowed byte gives BLE_ERROR_WRITE_PROTECTED, and
                // every other reply is invalid.
                return sensorCommandCode == SENSOR_COMMAND_CODE_READ_REGISTER_RESPONSE
                    ? BLE_SUCCESS
                    : (
                        sensorCommandCode == SENSOR_COMMAND_CODE_WRITE_REGISTER_RESPONSE && isWriteNotAllowed
                        ? BLE_ERROR_WRITE_PROTECTED
                        : BLE_ERROR_INVALID_RESPONSE
                        );
            }
            catch (Exception e)
            {
                this.Logger.Error(e, "Sensor.WriteRegister failed. RegAddress: " + regAddress);
                // The connection is dropped before rethrowing, the same as in the read methods.
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Requests the services and saves the service and characteristics.
        /// </summary>
        /// <returns>Zero if success.</returns>
        protected override async Task<int> GetServicesCharacteristics()
        {
            try
            {
                // The steps must run in this order: find the service, read its characteristics,
                // pick the send and receive pair, pair devices with older firmware, then choose
                // notification mode and register the handler. Any exception is swallowed and
                // reported as BLE_ERROR_DEVICE_NOT_FOUND.
                int errorCode;

                lock (_lockObject)
                {
                    if (BluetoothLeDevice == null)
                    {
                        Logger.Error("Disconnect if device was disposed.");
                        return BLE_ERROR_DEVICE_NOT_FOUND;
                    }

                    // Clearing the queue drops slots left from an earlier connection, so a new
                    // notification cannot complete an old request. The senders of those slots then
                    // run to their timeout.
                    _receivedData.Clear();
                }
                
                // GetServicesAsync sets _service only when exactly one matching service is found.
                errorCode = await GetServicesAsync();

                if(errorCode != BLE_SUCCESS)
                {
                    return errorCode;
                }
                
                if (_service == null)
                {
                    Logger.Error("BLE Service is null");
                    return BLE_ERROR_DEVICE_NOT_FOUND;
                }

                // Uncached mode asks the device itself, so stale cached handles are not reused
                // after a reconnect.
                var result = await _service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                if (result.Status != GattCommunicationStatus.Success || result.Characteristics.Count == 0)
                {
                    Logger.Error("Getting Characteristics was failed or not found.");
                    Logger.Debug($"Status: {result.Status}");
                    Logger.Debug($"Characteristic Count: {result.Characteristics?.Count}");
                    return BLE_ERROR_DEVICE_NOT_FOUND;
                }

                // Both characteristics are reset and chosen again from this list, so any pair from
                // an earlier connection is discarded.
                AssignCharacteristics(result.Characteristics);

                if (_receiveCharacteristic == null ||
                    _sendCharacteristic == null)
                {
                    Logger.Error("Null Characteristics.");
                    if (_receiveCharacteristic == null)
                    {
                        Logger.Debug("_receiveCharacteristic is null.");
                    }
                    if (_sendCharacteristic == null)
                    {
                        Logger.Debug("_sendCharacteristic is null.");
                    }
                    return BLE_ERROR_DEVICE_NOT_FOUND;
                }

                // The older characteristic UUIDs are chosen only when encrypted characteristics
                // are allowed, and those devices are paired at OS level here. The result is
                // ignored, so setup continues either way.
                if ((_sendCharacteristic.Uuid == ARCWI_SEND_CHARACTERISTIC_UUID_V20) ||
                    (_receiveCharacteristic.Uuid == ARCWI_RECEIVE_CHARACTERISTIC_UUID_V20))
                {
                    Logger.Information("Current Arc-Wi FW version is under v2.0.0.");
                    if (!await PairDeviceAsync())
                    {
                        Logger.Error("Unpairing was failed.");
                        //Even if pairing was failed, let's continue to ensure correct version numbers are returned.
                    }
                }

                // If characteristics' properties support notification, then sets support BLE notifications.
                var isRealWriteCharacteristicPresent =
                    (_sendCharacteristic.CharacteristicProperties & GattCharacteristicProperties.WriteWithoutResponse) ==
                    GattCharacteristicProperties.WriteWithoutResponse;

                // Notification mode needs a send characteristic that allows write-without-response
                // and a receive characteristic that allows notify; otherwise SendData writes with
                // response and then reads the receive characteristic.
                var isNotifyReceiveCharacteristicPresent =
                    (_receiveCharacteristic.CharacteristicProperties & GattCharacteristicProperties.Notify) ==
                    GattCharacteristicProperties.Notify;

                _supportNotifications = isNotifyReceiveCharacteristicPresent && isRealWriteCharacteristicPresent;

                // Returns success even when the descriptor write fails, because that failure only
                // switches the device to polled reads.
                return await RegisterDataChangedEventHandlerForReceiveCharacteristicAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e, "GetServicesCharacteristics - ");
                return BLE_ERROR_DEVICE_NOT_FOUND;
            }
        }

        /// <summary>
        /// Sets up notification characteristic(receive characteristic) to get a response.
        /// </summary>
        /// <returns>Zero if success.</returns>
        private async Task<int> RegisterDataChangedEventHandlerForReceiveCharacteristicAsync()
        {
            // In polled mode no descriptor is written and no handler is attached.
            if (!_supportNotifications)
            {
                return BLE_SUCCESS;
            }

            const GattClientCharacteristicConfigurationDescriptorValue notify =
                GattClientCharacteristicConfigurationDescriptorValue.Notify;

            // Writing the client configuration descriptor asks the device to push notifications on
            // the receive characteristic.
            var status =
                await _receiveCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(notify);

            //Android BLE HOI is not able to support indication even though it's on BLE spec. so ignore this error for now.
            //We will not handle response on BLE HOI, but do not send other commands before response arrives.
            if (status != GattCommunicationStatus.Success)
            {
                _supportNotifications = false;
            }
            else
            {
                // The handler is attached only after the descriptor write succeeds.
                // AssignCharacteristics detaches it at the next setup, so repeated setups do not
                // stack handlers.
                _receiveCharacteristic.ValueChanged += GattCharacteristic_ValueChanged;
            }

            return BLE_SUCCESS;
        }

        protected override void OnConnectionStatusChanged(BluetoothLEDevice sender)
        {
            // Only the Disconnected and Connected statuses are mapped to the Notify event, with
            // the current scan data attached.
            switch (sender.ConnectionStatus)
            {
                case BluetoothConnectionStatus.Disconnected:
                    Notify?.Invoke(this,
                        new ConnectionStateChangedEventArgs(GetScanData(), ConnectionState.Disconnected));
                    break;
                case BluetoothConnectionStatus.Connected:
                    Notify?.Invoke(this,
                        new ConnectionStateChangedEventArgs(GetScanData(), ConnectionState.Connected));
                    break;
                default:
                    // Any other status throws from inside the status-change callback.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Private Methods & Functions

        /// <summary>
        /// Picks the send and receive characteristics matching the supported BLE encryption.
        /// </summary>
        private void AssignCharacteristics(IReadOnlyList<GattCharacteristic> characteristics)
        {
            // 3G and other devices each check their own encrypted feature flag in the allowed
            // list.
            var isArcWi3G = ScanDataFacade.IsArcWi3G();
            // && binds tighter than ||, so this reads as (not 3G and EncryptedArcWi allowed) or
            // (3G and EncryptedArcWi3G allowed).
            var useEncryptedCharacteristics =
                !isArcWi3G && _availableBleEncryptions.Contains(BluetoothFeature.EncryptedArcWi) ||
                isArcWi3G && _availableBleEncryptions.Contains(BluetoothFeature.EncryptedArcWi3G);

            // The previous connection's characteristics and its notification handler are dropped.
            if (_receiveCharacteristic != null)
            {
                // The handler is removed before the field is cleared; once the field is null there
                // would be no reference left to unsubscribe from.
                _receiveCharacteristic.ValueChanged -= GattCharacteristic_ValueChanged;
            }
            _sendCharacteristic = null;
            _receiveCharacteristic = null;
            // The encrypted UUIDs overwrite a slot unconditionally, while the unencrypted UUIDs
            // fill a slot only if it is still empty. That makes encrypted characteristics win
            // whatever the listing order: if the unencrypted send characteristic comes first it is
            // assigned, then replaced when the encrypted one appears.
            foreach (var characteristic in characteristics)
            {
                Logger.Debug($"Characteristic found: {characteristic.Uuid}");

                if (characteristic.Uuid == ARCWI_SEND_CHARACTERISTIC_UUID_V20 && useEncryptedCharacteristics)
                {
                    _sendCharacteristic = characteristic;
                }

                if (characteristic.Uuid == ARCWI_RECEIVE_CHARACTERISTIC_UUID_V20 && useEncryptedCharacteristics)
                {
                    _receiveCharacteristic = characteristic;
                }

                // Unencrypted characteristics are used only when the allowed list contains
                // Unencrypted.
                if (characteristic.Uuid == SEND_CHARACTERISTIC_UUID &&
                    _availableBleEncryptions.Contains(BluetoothFeature.Unencrypted) &&
                    _sendCharacteristic == null)
                {
                    _sendCharacteristic = characteristic;
                }

                if (characteristic.Uuid == RECEIVE_CHARACTERISTIC_UUID &&
                    _availableBleEncryptions.Contains(BluetoothFeature.Unencrypted) &&
                    _receiveCharacteristic == null)
                {
                    _receiveCharacteristic = characteristic;
                }
            }
        }

        /// <summary>
        /// The BLE Sensor Read Register Command - command code(1), register address - 1(2), length(2).
        /// </summary>
        private static byte[] GetReadRegisterCommand(uint regAddress, uint length)
        {
            var requestCommand = SENSOR_COMMAND_CODE_READ_REGISTER_REQUEST;
            // The device counts addresses from one less than the caller does. The uint subtraction
            // and ushort cast mean 0 is sent as 0xFFFF, and the upper bits of large addresses are
            // dropped.
            var addressBytes = Helper.UShortToByteArray((ushort)(regAddress - 1));
            var lengthBytes = Helper.UShortToByteArray((ushort)length);
            
            // The buffer is sized from the helper's actual output. With two-byte conversions the
            // command is 5 bytes long.
            var command = new byte[
                1 +
                addressBytes.Length +
                lengthBytes.Length];
            command[0] = requestCommand;
            Buffer.BlockCopy(addressBytes, 0, command, 1, addressBytes.Length);
            Buffer.BlockCopy(lengthBytes, 0, command, 1 + addressBytes.Length, lengthBytes.Length);
            
            return command;
        }

        /// <summary>
        /// Creates the read config request command with the low byte of the field number.
        /// </summary>
        private static byte[] GetReadConfigRequestCommand(uint regAddress)
        {
            //Request Command
            var requestCommand = SENSOR_COMMAND_CODE_READ_CONFIG_REQUEST;
            var confirmCommand = SENSOR_COMMAND_CODE_READ_CONFIG_CONFIRM;
            // Only the low byte is sent. Example: field 300 is sent as 44.
            var regAddressLowByte = (byte)(regAddress);
            var command = new byte[3];
            command[0] = requestCommand;
            command[1] = confirmCommand;
            command[2] = regAddressLowByte;

            return command;
        }

        /// <summary>
        /// The BLE Sensor Write Register Command - command code(1), register address - 1(2), data.
        /// </summary>
        private static byte[] GetWriteRegisterCommand(uint regAddress, byte[] data)
        {
            // Layout: the command code, the two address bytes for the address minus one, then the
            // data unchanged. The command code used is READ_REGISTER_RESPONSE, which is also the
            // reply code WriteRegister accepts as success.
            var requestCommand = SENSOR_COMMAND_CODE_READ_REGISTER_RESPONSE;
            var addressBytes = Helper.UShortToByteArray((ushort)(regAddress - 1));
            var command = new byte[
                1 +
                addressBytes.Length +
                data.Length];
            command[0] = requestCommand;
            Buffer.BlockCopy(addressBytes, 0, command, 1, addressBytes.Length);
            Buffer.BlockCopy(data, 0, command, 1 + addressBytes.Length, data.Length);
            
            return command;
        }

        /// <summary>
        /// Rewrites read data for the listed register addresses into the layout newer firmware
        /// uses: the first byte is replaced by a 4-byte prefix chosen from the table below, and the
        /// remaining bytes follow unchanged. Any other address returns the input array itself.
        /// </summary>
        private static byte[] ConvertV200CommandsToV210Commands(uint regAddress, byte[] request)
        {
            var registersToBeProcessed = new uint[] {
            2090,
            2154,
            2218,
            2282,
            2346,
            2410,
            2472,
            2504,
            2536,
            2568,
            2600,
            2632,
            2664,
            2696,
            2728,
            2760,
            2792,
            2824,
            2856,
            2888,
            2920,
            2952,
            2984,
            3016,
            3048
            };

            // Linq Contains does a linear search over the fixed list of addresses on every call.
            if (!registersToBeProcessed.Contains(regAddress))
            {
                return request;
            }

            // request must hold at least one byte. An empty array, which a reply of exactly 3
            // bytes produces, throws here, and that exception propagates through ReadRegister.
            byte targetFlashPage = request[0];

            byte[] convertedCommand;

            // Each listed first-byte value selects its own 4-byte prefix. Values not listed fall
            // to the default branch.
            switch (targetFlashPage)
            {
                case 0x00:
                    convertedCommand = new byte[] { 0x00, 0x01, 0x00, 0x00 };
                    break;
                case 0x01:
                    convertedCommand = new byte[] { 0x00, 0x02, 0x00, 0x00 };
                    break;
                case 0x02:
                    convertedCommand = new byte[] { 0x00, 0x04, 0x00, 0x00 };
                    break;
                case 0x03:
                    convertedCommand = new byte[] { 0x00, 0x08, 0x00, 0x00 };
                    break;
                case 0x04:
                    convertedCommand = new byte[] { 0x00, 0x10, 0x00, 0x00 };
                    break;
                case 0x05:
                    convertedCommand = new byte[] { 0x00, 0x20, 0x00, 0x00 };
                    break;
                case 0x06:
                    convertedCommand = new byte[] { 0x00, 0x40, 0x00, 0x00 };
                    break;
                case 0x07:
                    convertedCommand = new byte[] { 0x00, 0x80, 0x00, 0x00 };
                    break;
                case 0x08:
                    convertedCommand = new byte[] { 0x01, 0x00, 0x00, 0x00 };
                    break;
                case 0x09:
                    convertedCommand = new byte[] { 0x02, 0x00, 0x00, 0x00 };
                    break;
                case 0x0A:
                    convertedCommand = new byte[] { 0x04, 0x00, 0x00, 0x00 };
                    break;
                case 0x0B:
                    convertedCommand = new byte[] { 0x08, 0x00, 0x00, 0x00 };
                    break;
                case 0x0C:
                    convertedCommand = new byte[] { 0x10, 0x00, 0x00, 0x00 };
                    break;
                case 0x0D:
                    convertedCommand = new byte[] { 0x20, 0x00, 0x00, 0x00 };
                    break;
                case 0x0E:
                    convertedCommand = new byte[] { 0x40, 0x00, 0x00, 0x00 };
                    break;
                case 0x0F:
                    convertedCommand = new byte[] { 0x80, 0x00, 0x00, 0x00 };
                    break;
                case 0x10:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x01 };
                    break;
                case 0x11:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x02 };
                    break;
                case 0x12:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x04 };
                    break;
                case 0x13:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x08 };
                    break;
                case 0x14:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x10 };
                    break;
                case 0x15:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x20 };
                    break;
                case 0x16:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x40 };
                    break;
                case 0x17:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x80 };
                    break;
                case 0x18:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x01, 0x00 };
                    break;
                case 0x19:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x02, 0x00 };
                    break;
                case 0x1A:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x04, 0x00 };
                    break;
                case 0x1B:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x08, 0x00 };
                    break;
                case 0x1C:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x10, 0x00 };
                    break;
                case 0x1D:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x20, 0x00 };
                    break;
                case 0x1E:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x40, 0x00 };
                    break;
                case 0x1F:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x80, 0x00 };
                    break;
                default:
                    convertedCommand = new byte[] { 0x00, 0x00, 0x00, 0x00 };
                    break;
            }

            // The output is three bytes longer than the input because one byte becomes four.
            // Example: a 5-byte input gives an 8-byte output, made of the 4-byte prefix plus input
            // bytes 1 to 4.
            var convertedV210Command = new byte[request.Length + 3];
            Buffer.BlockCopy(convertedCommand, 0, convertedV210Command, 0, 4);
            Buffer.BlockCopy(request, 1, convertedV210Command, 4, request.Length - 1);

            return convertedV210Command;
        }

        private void GattCharacteristic_ValueChanged(GattCharacteristic sender,
            GattValueChangedEventArgs args)
        {
            // Runs on the notification thread. The lock keeps the dequeue atomic with SendData's
            // enqueue and with RemovePendingReceivedData.
            lock (_lockObject)
            {
                // A notification that arrives when no request is waiting, for example after a
                // timeout removed its slot, is dropped.
                if (_receivedData.Count == 0)
                {
                    return;
                }

                // FIFO matching: each notification answers the oldest pending request, which
                // assumes the device replies in send order.
                var receivedData = _receivedData.Dequeue();

                try
                {
                    // The slot's own failure code is used, so a short reply yields the code its
                    // sender chose.
                    receivedData.Data = Parse(receivedData.ErrorCodes, args.CharacteristicValue);
                }
                finally
                {
                    // Set in finally so the waiting sender wakes even if Parse throws. In that
                    // case Data is not assigned here.
                    receivedData?.SyncEvent.Set();
                }
            }
        }

        /// <summary>
        /// Sends BLE Command. The return data of the command will be initially returned.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="failureErrorCode">if the command was failed, then set failure error code.</param>
        /// <param name="ignoreResponse">Don't wait or subscribe response.</param>
        public async Task<Tuple<int, byte[]>> SendData(byte[] command,
            int failureErrorCode, bool ignoreResponse = false)
        {
            ReceivedData receivedData = null;
            try
            {
                // Copied to a local so the whole call uses one characteristic even if setup
                // replaces the field meanwhile.
                var targetCharacteristic = _sendCharacteristic;

                if (targetCharacteristic == null)
                {
                    return new Tuple<int, byte[]>(failureErrorCode, null);
                }

                // The slot is enqueued before the write, so a reply that arrives immediately still
                // finds its slot.
                lock (_lockObject)
                {
                    // A slot is needed only in notification mode and only when a reply is
                    // expected.
                    if (!ignoreResponse && _supportNotifications)
                    {
                        // Prepares a response
                        receivedData = new ReceivedData
                        {
                            SyncEvent = new ManualResetEvent(false),
                            ErrorCodes = failureErrorCode
                        };
                        _receivedData.Enqueue(receivedData);
                    }
                }

                // Notification mode writes without a GATT acknowledgement and waits for the notify
                // instead; polled mode writes with an acknowledgement.
                var result = await targetCharacteristic.WriteValueWithResultAsync(command.AsBuffer(),
                    _supportNotifications
                        ? GattWriteOption.WriteWithoutResponse
                        : GattWriteOption.WriteWithResponse);

                // If the write fails, any slot enqueued above is removed from the queue here.
                if (result.Status != GattCommunicationStatus.Success)
                {
                    RemovePendingReceivedData(receivedData);
                    return new Tuple<int, byte[]>(failureErrorCode, null);
                }

                // No reply is wanted, so a successful write alone counts as success with null
                // data.
                if (ignoreResponse)
                {
                    return new Tuple<int, byte[]>(BLE_SUCCESS, null);
                }

                // Without notifications, the response is read from the receive characteristic.
                if (! _supportNotifications)
                {
                    // Thread.Sleep blocks the calling thread for the fixed delay so the device has
                    // time to prepare the reply before it is read.
                    Thread.Sleep(RFID_TAG_REQUIRED_DELAY_TIME);
                    // The receive characteristic is checked again because setup may have cleared
                    // it during the write and the delay.
                    if(_receiveCharacteristic == null)
                    {
                        return new Tuple<int, byte[]>(failureErrorCode, null);
                    }

                    var readResult = await _receiveCharacteristic.ReadValueAsync(BluetoothCacheMode.Uncached);

                    if (readResult.Status != GattCommunicationStatus.Success)
                    {
                        return new Tuple<int, byte[]>(failureErrorCode, null);
                    }

                    // Parse returns BLE_SUCCESS with the bytes, or the failure code with null when
                    // the reply is shorter than 3 bytes.
                    return Parse(failureErrorCode, readResult.Value);
                }
                else
                {
                    // WaitOne blocks the calling thread for up to WAITING_TIME_FOR_INDICATION.
                    // When signalled, Data holds what the notification handler parsed.
                    if (receivedData.SyncEvent.WaitOne(WAITING_TIME_FOR_INDICATION))
                    {
                        return receivedData.Data;
                    }

                    // On timeout this removes this request's own entry from the queue, if it is
                    // still there. A notification that arrives later then has no entry to
                    // complete and is dropped.
                    RemovePendingReceivedData(receivedData);

                    return new Tuple<int, byte[]>(failureErrorCode, null);
                }
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is rethrown instead of being turned into a failure code like the
                // other exceptions.
                throw;
            }
            catch (Exception e)
            {
                this.Logger.Error(e, "Writing command to Ble sensor was failed. ");
                // The slot is removed so that a later notification goes to the next request
                // instead of this failed one.
                RemovePendingReceivedData(receivedData);
                return new Tuple<int, byte[]>(failureErrorCode, null);
            }
        }

        /// <summary>
        /// Removes the given response slot from the queue, keeping the order of the others.
        /// </summary>
        private void RemovePendingReceivedData(ReceivedData receivedData)
        {
            // Null occurs when no slot was queued: responses were ignored, polled mode was in use,
            // or the call failed before queuing.
            if (receivedData == null)
            {
                return;
            }

            lock (_lockObject)
            {
                // Queue<T> has no remove-by-item, so the queue is rebuilt from every other entry
                // in its original order.
                var remaining = _receivedData.Where(d => d != receivedData).ToList();
                _receivedData.Clear();
                foreach (var item in remaining)
                {
                    _receivedData.Enqueue(item);
                }
            }
        }

        private Tuple<int, byte[]> Parse(int errorCode, IBuffer receiveBuffer)
        {
            // Copies the whole GATT buffer into a new array of its length.
            DataReader reader = DataReader.FromBuffer(receiveBuffer);
            var receiveData = new byte[receiveBuffer.Length];
            reader.ReadBytes(receiveData);

            // Fewer than 3 bytes cannot hold a command code and address, so the caller's failure
            // code is returned with no data.
            if (receiveData.Length < 3)
            {
                Logger.Warning("Received response data is too short. length: " + errorCode.ToString());
                return new Tuple<int, byte[]>(errorCode, null);
            }

            // Replies that also pass the advertiser-data check update the shared scan data as a
            // side effect, while the bytes are still returned to the caller.
            if (UwpSensorScanDataFacade.IsValidSensorAdvertiserData(receiveData))
            {
                ScanDataFacade.GetSensorScanData().SetScanData(receiveData);
            }

            return new Tuple<int, byte[]>(BLE_SUCCESS, receiveData);
        }
        
        /// <summary>
        /// Starts pairing on underliying OS with pre-defined pairing method in case device is not paired yet.
        /// </summary>
        private async Task<bool> PairDeviceAsync()
        {
            try
            {
                // Pairing is attempted only once setup has assigned a receive characteristic.
                if (_receiveCharacteristic == null)
                {
                    Logger.Error("Receive characteristic is not available, so pairing is not possible.");
                    return false;
                }

                this.Logger.Information("Starting pairing with the device.");

                // CreateDeviceInformation returns null instead of throwing, which the check below
                // handles.
                var deviceInformation = await CreateDeviceInformation();

                if (deviceInformation == null)
                {
                    Logger.Error("Unable to get DeviceInformation to pair.");
                    return false;
                }
                
                // An already-paired device counts as success and no pairing request is made.
                if(deviceInformation.Pairing.IsPaired)
                {
                    Logger.Information("Device is already paired, so no need to pair.");
                    return true;
                }

                Logger.Information("Device is not paired, so pairing process will be started.");

                return await PairAndHandlePairingRequested(deviceInformation);
            }
            catch (Exception e)
            {
                Logger.Error(e, "PairDeviceAsync");
                return false;
            }
        }

        private void PairingRequested(DeviceInformationCustomPairing sender,
                                      DevicePairingRequestedEventArgs args)
        {
            // Every pairing kind is accepted automatically, so no user input is collected here.
            Logger.Information($"Start Pairing. Pairing Kind: {args.PairingKind}");

            try
            {
                switch (args.PairingKind)
                {
                    // Windows itself will pop the confirmation dialog as part of "consent" if this
                    // is running on Desktop or Mobile
                    case DevicePairingKinds.ConfirmOnly:
                        Logger.Information("Pairing Kind: Confirm Only");
                        args.Accept();
                        break;

                    // We just show the PIN on this side. The ceremony is actually completed when
                    // the user enters the PIN on the target device. We automatically accept here, since
                    // we don't need the user to confirm if they saw the PIN on the target device.
                    case DevicePairingKinds.DisplayPin:
                        Logger.Information("Pairing Kind: Display PIN - " + args.Pin);
                        args.Accept();
                        break;

                    case DevicePairingKinds.ProvidePin:
                        Logger.Information("Pairing Kind: Provide PIN");
                        // Accepts with the fixed PIN string written in this call.
                        args.Accept("test_password");
                        break;

                    case DevicePairingKinds.ConfirmPinMatch:
                        Logger.Information("Pairing Kind: Confirm PIN Match - " + args.Pin);
                        args.Accept();
                        break;
                    default:
                        Logger.Warning("Non Discovered Pairing Kind - " + args.PairingKind);
                        // Unknown pairing kinds are accepted as well.
                        args.Accept();
                        break;
                }
            }
            catch (Exception e)
            {
                this.Logger.Error(e, "Args.Accept was failed.");
                // Accept is called once more after a failure; an exception from this second call
                // leaves the handler.
                args.Accept();
            }
        }

        private async Task<DeviceInformation> CreateDeviceInformation()
        {
            try
            {
                // Looks up the OS device record by the connected device's id. A failure is logged
                // and returns null.
                return await DeviceInformation.CreateFromIdAsync(BluetoothLeDevice.DeviceId);
            }
            catch(Exception ex)
            {
                Logger.Warning("DeviceInformation.CreateFromIdAsync was failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Unpairs the device if it is paired, otherwise pairs it.
        /// </summary>
        private async Task<bool> UnpairDevice()
        {
            try
            {
                Logger.Information("To connect with wireless adapter with FW version under 2.0.0 on emulator, unpairing is required.");

                DeviceInformation deviceInformation = await CreateDeviceInformation();

                if(deviceInformation == null)
                {
                    Logger.Warning("Cannot find DeviceInformation to unpair. maybe this is already unpaired.");
                    return false;
                }

                // The method toggles state: a paired device is unpaired, and an unpaired one is
                // paired through PairAndHandlePairingRequested.
                if (deviceInformation.Pairing.IsPaired)
                {
                    Logger.Information(
                        "An OS request to unpair BLE device was requested. Device Name: " + deviceInformation.Name);
                    
                    var unpairingResult = await deviceInformation.Pairing.UnpairAsync();

                    var status = unpairingResult.Status;

                    switch (status)
                    {
                        case DeviceUnpairingResultStatus.Unpaired:
                            Logger.Information("UnpairAsync result - Unpaired");
                            break;
                        case DeviceUnpairingResultStatus.AlreadyUnpaired:
                            Logger.Information("UnpairAsync result - Already Unpaired");
                            break;
                        // Only an explicit Failed status returns false. Unpaired, AlreadyUnpaired
                        // and unknown statuses all continue to the delay and return true.
                        case DeviceUnpairingResultStatus.Failed:
                            Logger.Error("UnpairAsync result - Failed. check if BLE sensor is already out of range.");
                            return false;
                        default:
                            Logger.Warning("UnpairAsync result - Unknown state: " + unpairingResult.Status);
                            break;
                    }

                    Logger.Information("Wait for 3 seconds to recover internal states of devices.");
                    
                    // Waits three seconds before GetServicesAsync tries again.
                    await Task.Delay(3000);
                    
                    return true;
                }
                Logger.Information("Found device, but it was not paired.");

                // An unpaired device is paired instead, and that result is returned.
                return await PairAndHandlePairingRequested(deviceInformation);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unpairing is failed.");
                return false;
            }
        }

        private async Task<int> GetServicesAsync()
        {
            // Trace when every query fails and UnpairDevice succeeds: the count goes 0 to 1, then
            // 2 triggers UnpairDevice and is reset to 1, then 2, then 3 ends the loop, so four
            // queries run. When UnpairDevice fails, the second and third failures each call it and
            // the loop ends after three queries.
            var retryCount = 0;
            bool pairingRequested = false;
            GattDeviceServicesResult result = null;

            do
            {
                Logger.Information("Trying to get services. retryCount: " + retryCount);
                Logger.Information("Current Gatt Session Status: " + CurrentGattSession?.SessionStatus);

                try
                {
                    // Exceptions from the query are logged and counted as a failed attempt; result
                    // keeps its earlier value.
                    result = await BluetoothLeDevice.GetGattServicesForUuidAsync(SERVICE_UUID,
                        BluetoothCacheMode.Uncached);
                    Logger.Information("Current Gatt Session Status: " + CurrentGattSession?.SessionStatus);
                }
                catch
                {
                    Logger.Warning("Getting Services has failed. retry count = " + retryCount);
                }

                if (result != null && result.Status == GattCommunicationStatus.Success && result.Services != null)
                {
                    Logger.Information("GetServicesAsync was succeeded.");
                    Logger.Debug($"Status: {result.Status}");
                    Logger.Debug($"Service Count: {result.Services?.Count}");

                    // A successful query that returns no service or several services counts as a
                    // failure and is retried.
                    if (result.Services.Count == 1)
                    {
                        _service = result.Services[0];
                        return BLE_SUCCESS;
                    }
                }

                // After the second failed attempt the pairing state is toggled once;
                // pairingRequested stops this from happening again after a success.
                if (++retryCount >= 2 && !pairingRequested)
                {
                    Logger.Warning("Retry pairing ...");

                    if (await UnpairDevice())
                    {
                        Logger.Information("Pairing Success!");
                        // Resetting the count to 1 gives two more attempts after the pairing
                        // change.
                        retryCount = 1;
                        pairingRequested = true;
                    }
                    else
                    {
                        Logger.Error("Pairing Failed!");
                    }
                }

            }
            while (retryCount < 3);

            // All attempts failed, so setup reports device-not-found and _service keeps whatever
            // value it had before.
            Logger.Error("Getting Services has failed.");
            return BLE_ERROR_DEVICE_NOT_FOUND;

        }

        #endregion
    }
}
