// Stand-in for WinRT's Windows.Devices.Bluetooth: the default adapter and BLE devices of the simulated
// radio (SimulatedBluetooth).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth.Simulation;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1
    }

    public enum BluetoothCacheMode
    {
        Uncached = 1
    }

    public enum BluetoothError
    {
        Success = 0,
        RadioNotAvailable = 1,
        NotSupported = 6
    }

    public class BluetoothAdapter
    {
        private BluetoothAdapter(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }

        public ulong BluetoothAddress { get; private set; }

        public bool IsPeripheralRoleSupported { get; private set; }

        /// <summary>Null when the PC has no adapter.</summary>
        public static IAsyncOperation<BluetoothAdapter> GetDefaultAsync()
        {
            lock (SimulatedBluetooth.SyncRoot)
            {
                // The adapter's DeviceId is a fixed string here, not the device interface id that
                // WinRT gives.
                var adapter = !SimulatedBluetooth.AdapterPresent ? null : new BluetoothAdapter("SimulatedBluetoothAdapter")
                {
                    BluetoothAddress = SimulatedBluetooth.AdapterAddress,
                    IsPeripheralRoleSupported = SimulatedBluetooth.IsPeripheralRoleSupported
                };
                return AsyncOperation<BluetoothAdapter>.From(adapter);
            }
        }
    }

    public sealed class BluetoothDeviceId
    {
        internal BluetoothDeviceId(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// A BLE device. The link comes up when its GATT services are asked for, and drops when it is disposed
    /// or the sensor goes out of reach; each change raises ConnectionStatusChanged.
    /// </summary>
    public sealed class BluetoothLEDevice : IDisposable
    {
        private const int ErrorDeviceNotAvailable = unchecked((int)0x800710DF);
        private readonly SimulatedBleSensor _sensor;
        private bool _connected;

        private BluetoothLEDevice(SimulatedBleSensor sensor)
        {
            _sensor = sensor;
            BluetoothAddress = sensor.Address;
            DeviceId = SimulatedBluetooth.DeviceIdOf(sensor.Address);
            BluetoothDeviceId = new BluetoothDeviceId(DeviceId);
        }

        public ulong BluetoothAddress { get; }
        public string DeviceId { get; }
        public BluetoothDeviceId BluetoothDeviceId { get; }

        public BluetoothConnectionStatus ConnectionStatus
        {
            get { lock (SimulatedBluetooth.SyncRoot) { return _connected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected; } }
        }

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        /// <summary>Null for a device that is not in reach; throws "device not ready" without an adapter.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            lock (SimulatedBluetooth.SyncRoot)
            {
                if (!SimulatedBluetooth.AdapterPresent)
                {
                    // The exception is thrown by the call itself, before any operation is
                    // returned; in WinRT such a failure comes from the async operation.
                    throw new COMException("The device is not ready for use.", ErrorDeviceNotAvailable);
                }
                var sensor = SimulatedBluetooth.Find(bluetoothAddress);
                return AsyncOperation<BluetoothLEDevice>.From(sensor == null || sensor.OutOfReach ? null : new BluetoothLEDevice(sensor));
            }
        }

        /// <summary>
        /// The cacheMode argument is ignored here; WinRT with Uncached queries the device for its
        /// services.
        /// </summary>
        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid, BluetoothCacheMode cacheMode)
        {
            lock (SimulatedBluetooth.SyncRoot)
            {
                if (_sensor.OutOfReach)
                {
                    return AsyncOperation<GattDeviceServicesResult>.From(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, null));
                }
            }
            SetConnected(true);
            var services = new[] { _sensor.Service }.Where(s => s.Uuid == serviceUuid).ToList();
            return AsyncOperation<GattDeviceServicesResult>.From(new GattDeviceServicesResult(GattCommunicationStatus.Success, services));
        }

        public void Dispose()
        {
            SetConnected(false);
        }

        internal void SetConnected(bool connected)
        {
            lock (SimulatedBluetooth.SyncRoot)
            {
                if (_connected == connected)
                {
                    return;
                }
                _connected = connected;
                if (connected)
                {
                    _sensor.Links.Add(this);
                }
                else
                {
                    _sensor.Links.Remove(this);
                }
            }
            ConnectionStatusChanged?.Invoke(this, null);
        }
    }
}
