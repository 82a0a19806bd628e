// The simulated Bluetooth radio behind this stand-in of the WinRT Bluetooth API (not part of that API).
// Tests and a run without hardware configure it in code: SimulatedBluetooth.Sensors lists the BLE sensors
// in the air (address, name, advertising frames, GATT service, register map, out-of-reach flag);
// AdapterPresent / IsPeripheralRoleSupported describe the PC's adapter. Reset() restores the default: an
// adapter and no sensors.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth.Simulation
{
    public static class SimulatedBluetooth
    {
        /// <summary>Taken by every call of the stand-in; take it too when changing the configuration while the program runs.</summary>
        public static readonly object SyncRoot = new object();

        public static bool AdapterPresent { get; set; }
        public static bool IsPeripheralRoleSupported { get; set; }
        public static ulong AdapterAddress { get; set; }
        /// <summary>Time between two rounds of advertisements that a started watcher receives.</summary>
        public static int AdvertisingIntervalMs { get; set; }
        public static List<SimulatedBleSensor> Sensors { get; private set; }

        static SimulatedBluetooth()
        {
            Reset();
        }

        public static void Reset()
        {
            lock (SyncRoot)
            {
                AdapterPresent = true;
                IsPeripheralRoleSupported = true;
                AdapterAddress = 0x00155D000001;
                AdvertisingIntervalMs = 100;
                Sensors = new List<SimulatedBleSensor>();
            }
        }

        internal static SimulatedBleSensor Find(ulong address)
        {
            return Sensors.FirstOrDefault(s => s.Address == address);
        }

        internal static string DeviceIdOf(ulong address)
        {
            return "BluetoothLE#BluetoothLE" + AdapterAddress.ToString("x12") + "-" + address.ToString("x12");
        }
    }

    /// <summary>
    /// A BLE sensor: it advertises its frames (manufacturer data) while in reach, and offers one GATT
    /// service with a send characteristic (the PC writes requests) and a receive characteristic (the
    /// sensor's replies, as notifications or to be read). Answer() speaks the register protocol; derive
    /// from this class to answer more.
    /// </summary>
    public class SimulatedBleSensor
    {
        private bool _outOfReach;
        internal readonly List<BluetoothLEDevice> Links = new List<BluetoothLEDevice>();

        /// <summary>The send characteristic writes without response and the receive characteristic notifies.</summary>
        public SimulatedBleSensor(ulong address, Guid service, Guid send, Guid receive)
        {
            Address = address;
            Name = "Sensor " + address.ToString("X12");
            Receive = new GattCharacteristic(this, receive, GattCharacteristicProperties.Notify | GattCharacteristicProperties.Read);
            Send = new GattCharacteristic(this, send, GattCharacteristicProperties.WriteWithoutResponse | GattCharacteristicProperties.Write);
            Service = new GattDeviceService(this, service, new[] { Send, Receive });
        }

        public ulong Address { get; }
        public string Name { get; set; }
        public short Rssi { get; set; } = -60;
        /// <summary>The advertising frames (manufacturer-specific data), sent in turn each round.</summary>
        public List<byte[]> Advertisements { get; } = new List<byte[]>();
        /// <summary>16-bit registers by the address the program names (the wire carries it minus one).</summary>
        public Dictionary<uint, ushort> Registers { get; } = new Dictionary<uint, ushort>();
        /// <summary>Registers whose writes are refused as write-protected.</summary>
        public HashSet<uint> WriteProtected { get; } = new HashSet<uint>();
        public bool Paired { get; set; }
        public GattDeviceService Service { get; }
        public GattCharacteristic Send { get; }
        public GattCharacteristic Receive { get; }

        /// <summary>Out of reach: it neither advertises nor can be reached, and a link to it drops.</summary>
        public bool OutOfReach
        {
            get { return _outOfReach; }
            set
            {
                List<BluetoothLEDevice> links;
                lock (SimulatedBluetooth.SyncRoot)
                {
                    _outOfReach = value;
                    links = value ? Links.ToList() : new List<BluetoothLEDevice>();
                }
                links.ForEach(l => l.SetConnected(false));
            }
        }

        public bool IsLinked
        {
            get { lock (SimulatedBluetooth.SyncRoot) { return Links.Count > 0; } }
        }

        /// <summary>
        /// The reply to one request, or null for none. Read [0x00, addr-1 (2), count (2)] → [0x00, addr-1,
        /// registers…]; a register never written does not answer. Write [0x10, addr-1 (2), data…] →
        /// [0x10, addr-1], or [0x30, addr-1, 0x00, 0x06] for a write-protected register.
        /// Multi-byte fields are big-endian. Called under SyncRoot.
        /// </summary>
        public virtual byte[] Answer(byte[] request)
        {
            if (request.Length < 3)
            {
                return null;
            }

            var address = (uint)((request[1] << 8) | request[2]) + 1;
            if (request[0] == 0x00 && request.Length == 5)
            {
                var count = (request[3] << 8) | request[4];
                var reply = new List<byte> { 0x00, request[1], request[2] };
                for (uint i = 0; i < count; i++)
                {
                    if (!Registers.TryGetValue(address + i, out var value))
                    {
                        return null;
                    }
                    reply.Add((byte)(value >> 8));
                    reply.Add((byte)value);
                }
                return reply.ToArray();
            }

            if (request[0] == 0x10)
            {
                var count = (request.Length - 3) / 2;
                if (Enumerable.Range(0, count).Any(i => WriteProtected.Contains(address + (uint)i)))
                {
                    return new byte[] { 0x30, request[1], request[2], 0x00, 0x06 };
                }
                for (var i = 0; i < count; i++)
                {
                    Registers[address + (uint)i] = (ushort)((request[3 + 2 * i] << 8) | request[4 + 2 * i]);
                }
                return new byte[] { 0x10, request[1], request[2] };
            }

            return null;
        }
    }
}
