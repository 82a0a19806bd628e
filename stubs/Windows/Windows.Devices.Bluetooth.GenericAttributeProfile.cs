// Stand-in for WinRT's Windows.Devices.Bluetooth.GenericAttributeProfile: the GATT client side (services,
// characteristics, sessions of the simulated sensors) and the GATT server side (a local service that the
// PC offers and advertises in the peripheral role).
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth.Simulation;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        Notify = 1
    }

    public enum GattWriteOption
    {
        WriteWithResponse = 0,
        WriteWithoutResponse = 1
    }

    public enum GattSessionStatus
    {
        Closed = 0,
        Active = 1
    }

    public enum GattProtectionLevel
    {
        Plain = 0
    }

    public enum GattServiceProviderAdvertisementStatus
    {
        Created = 0,
        Stopped = 1,
        Started = 2
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattWriteResult
    {
        internal GattWriteResult(GattCommunicationStatus status)
        {
            Status = status;
        }

        public GattCommunicationStatus Status { get; }
    }

    public sealed class GattReadResult
    {
        internal GattReadResult(GattCommunicationStatus status, IBuffer value)
        {
            Status = status;
            Value = value;
        }

        public GattCommunicationStatus Status { get; }
        public IBuffer Value { get; }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
        }

        public IBuffer CharacteristicValue { get; }
    }

    /// <summary>A sensor's service; the same object on every connection.</summary>
    public sealed class GattDeviceService
    {
        private readonly SimulatedBleSensor _sensor;
        private readonly IReadOnlyList<GattCharacteristic> _characteristics;

        internal GattDeviceService(SimulatedBleSensor sensor, Guid uuid, IReadOnlyList<GattCharacteristic> characteristics)
        {
            _sensor = sensor;
            Uuid = uuid;
            _characteristics = characteristics;
        }

        public Guid Uuid { get; }

        /// <summary>
        /// The cacheMode argument is ignored, and the fixed list is returned whenever the sensor is
        /// linked; WinRT with Uncached would query the device.
        /// </summary>
        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
        {
            return AsyncOperation<GattCharacteristicsResult>.From(_sensor.IsLinked
                ? new GattCharacteristicsResult(GattCommunicationStatus.Success, _characteristics)
                : new GattCharacteristicsResult(GattCommunicationStatus.Unreachable, new GattCharacteristic[0]));
        }
    }

    /// <summary>
    /// A sensor's characteristic. A write to the send characteristic is handed to the sensor's Answer; its
    /// reply becomes the receive characteristic's value and is notified to a subscriber.
    /// </summary>
    public sealed class GattCharacteristic
    {
        private readonly SimulatedBleSensor _sensor;
        private IBuffer _value;
        private bool _notifying;

        internal GattCharacteristic(SimulatedBleSensor sensor, Guid uuid, GattCharacteristicProperties properties)
        {
            _sensor = sensor;
            Uuid = uuid;
            CharacteristicProperties = properties;
        }

        public Guid Uuid { get; }
        public GattCharacteristicProperties CharacteristicProperties { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            if (!_sensor.IsLinked)
            {
                return AsyncOperation<GattCommunicationStatus>.From(GattCommunicationStatus.Unreachable);
            }
            if ((CharacteristicProperties & GattCharacteristicProperties.Notify) == 0)
            {
                return AsyncOperation<GattCommunicationStatus>.From(GattCommunicationStatus.ProtocolError);
            }
            _notifying = clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify;
            return AsyncOperation<GattCommunicationStatus>.From(GattCommunicationStatus.Success);
        }

        /// <summary>
        /// The writeOption argument is ignored: both options go through Answer in the same way and
        /// give Success on a linked send characteristic, whereas WinRT sends WriteWithoutResponse
        /// without waiting for an acknowledgement.
        /// </summary>
        public IAsyncOperation<GattWriteResult> WriteValueWithResultAsync(IBuffer value, GattWriteOption writeOption)
        {
            byte[] reply;
            lock (SimulatedBluetooth.SyncRoot)
            {
                if (!_sensor.IsLinked || this != _sensor.Send)
                {
                    return AsyncOperation<GattWriteResult>.From(new GattWriteResult(GattCommunicationStatus.Unreachable));
                }
                var request = ByteBuffer.BytesOf(value);
                reply = _sensor.Answer(request);
            }
            if (reply != null)
            {
                // The reply is delivered, and ValueChanged raised, before this call returns its
                // result, so handlers run inside the write; in WinRT a notification arrives on its
                // own, later.
                _sensor.Receive.Deliver(reply);
            }
            return AsyncOperation<GattWriteResult>.From(new GattWriteResult(GattCommunicationStatus.Success));
        }

        /// <summary>
        /// No read reaches the sensor: the value last delivered to this characteristic is returned,
        /// and before any delivery the result is Unreachable even when linked, unlike a WinRT read,
        /// which asks the device.
        /// </summary>
        public IAsyncOperation<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            lock (SimulatedBluetooth.SyncRoot)
            {
                return AsyncOperation<GattReadResult>.From(_sensor.IsLinked && _value != null
                    ? new GattReadResult(GattCommunicationStatus.Success, _value)
                    : new GattReadResult(GattCommunicationStatus.Unreachable, null));
            }
        }

        private void Deliver(byte[] data)
        {
            bool notify;
            lock (SimulatedBluetooth.SyncRoot)
            {
                _value = new ByteBuffer(data);
                notify = _notifying;
            }
            if (notify)
            {
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(data)));
            }
        }
    }

    public sealed class GattSessionStatusChangedEventArgs
    {
        internal GattSessionStatusChangedEventArgs(GattSessionStatus status)
        {
            Status = status;
        }

        public GattSessionStatus Status { get; }
    }

    /// <summary>A GATT session with a device: active until disposed.</summary>
    public sealed class GattSession : IDisposable
    {
        internal GattSession(BluetoothDeviceId deviceId)
        {
            DeviceId = deviceId;
        }

        public BluetoothDeviceId DeviceId { get; }
        public bool MaintainConnection { get; set; }
        /// <summary>
        /// SessionStatus starts Active whatever the link and changes only on Dispose, and
        /// MaintainConnection has no effect; in WinRT the status follows the actual connection.
        /// </summary>
        public GattSessionStatus SessionStatus { get; private set; } = GattSessionStatus.Active;

        public event TypedEventHandler<GattSession, GattSessionStatusChangedEventArgs> SessionStatusChanged;

        public static IAsyncOperation<GattSession> FromDeviceIdAsync(BluetoothDeviceId deviceId)
        {
            return AsyncOperation<GattSession>.From(new GattSession(deviceId));
        }

        public void Dispose()
        {
            if (SessionStatus == GattSessionStatus.Closed)
            {
                return;
            }
            SessionStatus = GattSessionStatus.Closed;
            SessionStatusChanged?.Invoke(this, new GattSessionStatusChangedEventArgs(SessionStatus));
        }
    }

    // ---- Server side (the PC in the peripheral role) ----

    public sealed class GattServiceProviderResult
    {
        internal GattServiceProviderResult(BluetoothError error, GattServiceProvider serviceProvider)
        {
            Error = error;
            ServiceProvider = serviceProvider;
        }

        public BluetoothError Error { get; }
        public GattServiceProvider ServiceProvider { get; }
    }

    public sealed class GattServiceProviderAdvertisingParameters
    {
        public bool IsConnectable { get; set; }
        public bool IsDiscoverable { get; set; }
        public IBuffer ServiceData { get; set; }
    }

    public sealed class GattServiceProviderAdvertisementStatusChangedEventArgs
    {
        internal GattServiceProviderAdvertisementStatusChangedEventArgs(GattServiceProviderAdvertisementStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Error is fixed at Success here, while WinRT reports the reason a status change failed.
        /// </summary>
        public BluetoothError Error => BluetoothError.Success;
        public GattServiceProviderAdvertisementStatus Status { get; }
    }

    /// <summary>A local GATT service that the PC offers; advertised between StartAdvertising and StopAdvertising.</summary>
    public sealed partial class GattServiceProvider
    {
        private GattServiceProvider(Guid serviceUuid)
        {
            Service = new GattLocalService(serviceUuid);
        }

        public GattLocalService Service { get; }
        public GattServiceProviderAdvertisementStatus AdvertisementStatus { get; private set; } = GattServiceProviderAdvertisementStatus.Created;
        public GattServiceProviderAdvertisingParameters AdvertisingParameters { get; private set; }

        public event TypedEventHandler<GattServiceProvider, GattServiceProviderAdvertisementStatusChangedEventArgs> AdvertisementStatusChanged;

        /// <summary>Fails with RadioNotAvailable without an adapter and NotSupported without the peripheral role.</summary>
        public static IAsyncOperation<GattServiceProviderResult> CreateAsync(Guid serviceUuid)
        {
            lock (SimulatedBluetooth.SyncRoot)
            {
                var error = !SimulatedBluetooth.AdapterPresent ? BluetoothError.RadioNotAvailable
                    : !SimulatedBluetooth.IsPeripheralRoleSupported ? BluetoothError.NotSupported
                    : BluetoothError.Success;
                return AsyncOperation<GattServiceProviderResult>.From(
                    new GattServiceProviderResult(error, error == BluetoothError.Success ? new GattServiceProvider(serviceUuid) : null));
            }
        }

        public void StartAdvertising(GattServiceProviderAdvertisingParameters parameters)
        {
            AdvertisingParameters = parameters;
            SetStatus(GattServiceProviderAdvertisementStatus.Started);
        }

        public void StopAdvertising()
        {
            SetStatus(GattServiceProviderAdvertisementStatus.Stopped);
        }

        private void SetStatus(GattServiceProviderAdvertisementStatus status)
        {
            AdvertisementStatus = status;
            Advertise(status == GattServiceProviderAdvertisementStatus.Started);
            AdvertisementStatusChanged?.Invoke(this, new GattServiceProviderAdvertisementStatusChangedEventArgs(status));
        }
    }

    public sealed class GattLocalService
    {
        private readonly List<GattLocalCharacteristic> _characteristics = new List<GattLocalCharacteristic>();

        internal GattLocalService(Guid uuid)
        {
            Uuid = uuid;
        }

        public Guid Uuid { get; }
        public IReadOnlyList<GattLocalCharacteristic> Characteristics => _characteristics;

        public IAsyncOperation<GattLocalCharacteristicResult> CreateCharacteristicAsync(Guid characteristicUuid, GattLocalCharacteristicParameters parameters)
        {
            var characteristic = new GattLocalCharacteristic(characteristicUuid, parameters);
            _characteristics.Add(characteristic);
            return AsyncOperation<GattLocalCharacteristicResult>.From(new GattLocalCharacteristicResult(BluetoothError.Success, characteristic));
        }
    }

    public sealed class GattLocalCharacteristicParameters
    {
        public GattCharacteristicProperties CharacteristicProperties { get; set; }
        public GattProtectionLevel WriteProtectionLevel { get; set; }
        public string UserDescription { get; set; }
    }

    public sealed class GattLocalCharacteristicResult
    {
        internal GattLocalCharacteristicResult(BluetoothError error, GattLocalCharacteristic characteristic)
        {
            Error = error;
            Characteristic = characteristic;
        }

        public BluetoothError Error { get; }
        public GattLocalCharacteristic Characteristic { get; }
    }

    public sealed class GattSubscribedClient
    {
        internal GattSubscribedClient(GattSession session)
        {
            Session = session;
        }

        public GattSession Session { get; }
    }

    public sealed class GattClientNotificationResult
    {
        internal GattClientNotificationResult(GattSubscribedClient subscribedClient, GattCommunicationStatus status)
        {
            SubscribedClient = subscribedClient;
            Status = status;
        }

        public GattSubscribedClient SubscribedClient { get; }
        public GattCommunicationStatus Status { get; }
    }

    /// <summary>
    /// A characteristic of a local service. Clients (a phone) subscribe to it and write to it; a
    /// notification reaches each subscribed client whose session is active.
    /// </summary>
    public sealed partial class GattLocalCharacteristic
    {
        private readonly List<GattSubscribedClient> _subscribedClients = new List<GattSubscribedClient>();

        internal GattLocalCharacteristic(Guid uuid, GattLocalCharacteristicParameters parameters)
        {
            Uuid = uuid;
            // WriteProtectionLevel from the parameters is not kept, so no protection is applied to
            // writes.
            CharacteristicProperties = parameters.CharacteristicProperties;
            UserDescription = parameters.UserDescription;
        }

        public Guid Uuid { get; }
        public GattCharacteristicProperties CharacteristicProperties { get; }
        public string UserDescription { get; }

        public IReadOnlyList<GattSubscribedClient> SubscribedClients
        {
            get { lock (_subscribedClients) { return _subscribedClients.ToList(); } }
        }

        public event TypedEventHandler<GattLocalCharacteristic, GattWriteRequestedEventArgs> WriteRequested;

        public event TypedEventHandler<GattLocalCharacteristic, object> SubscribedClientsChanged;

        public IAsyncOperation<IReadOnlyList<GattClientNotificationResult>> NotifyValueAsync(IBuffer value)
        {
            Deliver(value);
            IReadOnlyList<GattClientNotificationResult> results = SubscribedClients
                .Select(c => new GattClientNotificationResult(c, c.Session.SessionStatus == GattSessionStatus.Active
                    ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable))
                .ToList();
            return AsyncOperation<IReadOnlyList<GattClientNotificationResult>>.From(results);
        }
    }

    public sealed class GattWriteRequestedEventArgs
    {
        private readonly GattWriteRequest _request;

        internal GattWriteRequestedEventArgs(GattSession session, GattWriteRequest request)
        {
            Session = session;
            _request = request;
        }

        public GattSession Session { get; }

        public Deferral GetDeferral()
        {
            // The deferral has no completion handler, so completing it signals nothing; in WinRT,
            // completing it tells the system that the handler has finished with the request.
            return new Deferral(null);
        }

        public IAsyncOperation<GattWriteRequest> GetRequestAsync()
        {
            return AsyncOperation<GattWriteRequest>.From(_request);
        }
    }

    public sealed class GattWriteRequest
    {
        internal GattWriteRequest(IBuffer value, GattWriteOption option)
        {
            Value = value;
            Option = option;
        }

        public IBuffer Value { get; }
        public GattWriteOption Option { get; }
        public bool Responded { get; private set; }

        public void Respond()
        {
            // Respond here only sets Responded; in WinRT it sends the write response to the
            // client.
            Responded = true;
        }
    }
}
