// Stand-in for WinRT's Windows.Devices.Bluetooth.Advertisement: a watcher that, while started, receives
// the advertising frames of every simulated sensor in reach, one round each AdvertisingIntervalMs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using Windows.Devices.Bluetooth.Simulation;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Active = 1
    }

    public enum BluetoothLEAdvertisementWatcherStatus
    {
        Created = 0,
        Started = 1,
        /// <summary>
        /// WinRT also has Stopping (2); this stub never passes through it, and Stop sets Stopped at
        /// once.
        /// </summary>
        Stopped = 3,
        Aborted = 4
    }

    public sealed class BluetoothLEManufacturerData
    {
        internal BluetoothLEManufacturerData(IBuffer data)
        {
            Data = data;
        }

        public IBuffer Data { get; set; }
    }

    public sealed class BluetoothLEAdvertisement
    {
        public IList<BluetoothLEManufacturerData> ManufacturerData { get; } = new List<BluetoothLEManufacturerData>();
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        internal BluetoothLEAdvertisementReceivedEventArgs(ulong address, short rssi, BluetoothLEAdvertisement advertisement)
        {
            BluetoothAddress = address;
            RawSignalStrengthInDBm = rssi;
            Advertisement = advertisement;
        }

        public ulong BluetoothAddress { get; }
        public short RawSignalStrengthInDBm { get; }
        public BluetoothLEAdvertisement Advertisement { get; }
    }

    public sealed class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
        internal BluetoothLEAdvertisementWatcherStoppedEventArgs(BluetoothError error)
        {
            Error = error;
        }

        public BluetoothError Error { get; }
    }

    public sealed class BluetoothLEAdvertisementWatcher
    {
        private readonly object _lock = new object();
        private Timer _timer;

        /// <summary>
        /// ScanningMode is stored but nothing here reads it, whereas in WinRT the Active mode also
        /// asks devices for scan responses.
        /// </summary>
        public BluetoothLEScanningMode ScanningMode { get; set; }
        public bool AllowExtendedAdvertisements { get; set; }
        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; } = BluetoothLEAdvertisementWatcherStatus.Created;

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        /// <summary>Without an adapter the watcher aborts at once (Stopped with RadioNotAvailable).</summary>
        public void Start()
        {
            bool present;
            lock (SimulatedBluetooth.SyncRoot)
            {
                present = SimulatedBluetooth.AdapterPresent;
            }
            lock (_lock)
            {
                if (present)
                {
                    Status = BluetoothLEAdvertisementWatcherStatus.Started;
                    _timer ??= new Timer(_ => Round(), null, 0, Math.Max(1, SimulatedBluetooth.AdvertisingIntervalMs));
                    return;
                }
                Status = BluetoothLEAdvertisementWatcherStatus.Aborted;
            }
            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs(BluetoothError.RadioNotAvailable));
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_timer == null)
                {
                    return;
                }
                _timer.Dispose();
                _timer = null;
                Status = BluetoothLEAdvertisementWatcherStatus.Stopped;
            }
            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs(BluetoothError.Success));
        }

        private void Round()
        {
            List<BluetoothLEAdvertisementReceivedEventArgs> received;
            lock (SimulatedBluetooth.SyncRoot)
            {
                received = SimulatedBluetooth.Sensors.Where(s => !s.OutOfReach && SimulatedBluetooth.AdapterPresent)
                    .SelectMany(s => s.Advertisements.Where(f => AllowExtendedAdvertisements || f.Length <= 31).Select(f =>
                    {
                        var advertisement = new BluetoothLEAdvertisement();
                        // The whole frame becomes the Data of a single manufacturer data entry,
                        // unparsed and without a company identifier, whereas WinRT splits an
                        // advertisement into its data sections and reports the company identifier
                        // apart from the data.
                        advertisement.ManufacturerData.Add(new BluetoothLEManufacturerData(f.AsBuffer()));
                        return new BluetoothLEAdvertisementReceivedEventArgs(s.Address, s.Rssi, advertisement);
                    }))
                    .ToList();
            }
            lock (_lock)
            {
                if (Status != BluetoothLEAdvertisementWatcherStatus.Started)
                {
                    return;
                }
                foreach (var args in received)
                {
                    Received?.Invoke(this, args);
                }
            }
        }
    }
}
