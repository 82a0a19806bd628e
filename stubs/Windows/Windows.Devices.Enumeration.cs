// Stand-in for WinRT's Windows.Devices.Enumeration, as far as pairing a simulated BLE sensor goes.
using System;
using Windows.Devices.Bluetooth.Simulation;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    [Flags]
    public enum DevicePairingKinds : uint
    {
        ConfirmOnly = 1,
        DisplayPin = 2,
        ProvidePin = 4,
        ConfirmPinMatch = 8
    }

    public enum DevicePairingResultStatus
    {
        Paired = 0,
        AlreadyPaired = 3,
        Failed = 19
    }

    public enum DeviceUnpairingResultStatus
    {
        Unpaired = 0,
        AlreadyUnpaired = 1,
        Failed = 4
    }

    public sealed class DeviceInformation
    {
        private DeviceInformation(SimulatedBleSensor sensor)
        {
            Name = sensor.Name;
            Pairing = new DeviceInformationPairing(sensor);
        }

        public string Name { get; }
        public DeviceInformationPairing Pairing { get; }

        /// <summary>Throws for an id that names no sensor in reach.</summary>
        public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId)
        {
            lock (SimulatedBluetooth.SyncRoot)
            {
                var sensor = SimulatedBluetooth.Sensors.Find(s => SimulatedBluetooth.DeviceIdOf(s.Address) == deviceId && !s.OutOfReach);
                if (sensor == null)
                {
                    throw new ArgumentException("Element not found.", nameof(deviceId));
                }
                return AsyncOperation<DeviceInformation>.From(new DeviceInformation(sensor));
            }
        }
    }

    public sealed class DeviceInformationPairing
    {
        private readonly SimulatedBleSensor _sensor;

        internal DeviceInformationPairing(SimulatedBleSensor sensor)
        {
            _sensor = sensor;
            Custom = new DeviceInformationCustomPairing(sensor);
        }

        public bool IsPaired => _sensor.Paired;
        public DeviceInformationCustomPairing Custom { get; }

        public IAsyncOperation<DeviceUnpairingResult> UnpairAsync()
        {
            var status = _sensor.Paired ? DeviceUnpairingResultStatus.Unpaired : DeviceUnpairingResultStatus.AlreadyUnpaired;
            _sensor.Paired = false;
            return AsyncOperation<DeviceUnpairingResult>.From(new DeviceUnpairingResult(status));
        }
    }

    /// <summary>Pairing asks the caller through PairingRequested (confirm only); it pairs once accepted.</summary>
    public sealed class DeviceInformationCustomPairing
    {
        private readonly SimulatedBleSensor _sensor;

        internal DeviceInformationCustomPairing(SimulatedBleSensor sensor)
        {
            _sensor = sensor;
        }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
        {
            if (_sensor.Paired)
            {
                return AsyncOperation<DevicePairingResult>.From(new DevicePairingResult(DevicePairingResultStatus.AlreadyPaired));
            }
            // This stub always asks with ConfirmOnly and an empty PIN, and only when the caller
            // lists ConfirmOnly, so other kinds alone end in Failed; WinRT asks with a kind chosen
            // from those supported.
            var args = new DevicePairingRequestedEventArgs(DevicePairingKinds.ConfirmOnly, string.Empty);
            if ((pairingKindsSupported & DevicePairingKinds.ConfirmOnly) != 0)
            {
                PairingRequested?.Invoke(this, args);
            }
            // Pairing ends as soon as the handlers return; these event args offer no deferral,
            // unlike WinRT's.
            _sensor.Paired = args.Accepted;
            return AsyncOperation<DevicePairingResult>.From(new DevicePairingResult(args.Accepted ? DevicePairingResultStatus.Paired : DevicePairingResultStatus.Failed));
        }
    }

    public sealed class DevicePairingRequestedEventArgs
    {
        internal DevicePairingRequestedEventArgs(DevicePairingKinds pairingKind, string pin)
        {
            PairingKind = pairingKind;
            Pin = pin;
        }

        public DevicePairingKinds PairingKind { get; }
        public string Pin { get; }
        internal bool Accepted { get; private set; }

        public void Accept()
        {
            Accepted = true;
        }

        public void Accept(string pin)
        {
            // The PIN is ignored here; in WinRT it is the PIN passed on to the device.
            Accepted = true;
        }
    }

    public sealed class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status)
        {
            Status = status;
        }

        public DevicePairingResultStatus Status { get; }
    }

    public sealed class DeviceUnpairingResult
    {
        internal DeviceUnpairingResult(DeviceUnpairingResultStatus status)
        {
            Status = status;
        }

        public DeviceUnpairingResultStatus Status { get; }
    }
}
