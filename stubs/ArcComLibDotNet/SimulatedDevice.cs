// Stand-in for the native device library ArcComLibDotNet (not available): the simulated hardware behind it.
// Tests and a run without hardware configure it here: SimulatedDevice.Ports lists the virtual COM ports,
// each with the Modbus sensors on its RS-485 bus. Reset() restores the default: one port (COM3) with one
// sensor at Modbus address 1.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static ArcComLibDotNet.ComPortSettings;

namespace ArcComLibDotNet
{
    public static class SimulatedDevice
    {
        public const string DefaultManufacturer = "ArcComLib Simulator";
        public const string DefaultProduct = "Virtual RS-485 Port";

        /// <summary>
        /// Taken by every library call; take it too when changing the configuration while the program runs.
        /// </summary>
        public static readonly object SyncRoot = new object();

        public static List<VirtualComPort> Ports { get; private set; }

        static SimulatedDevice()
        {
            Reset();
        }

        public static void Reset()
        {
            lock (SyncRoot)
            {
                var port = new VirtualComPort(3);
                port.Sensors.Add(new SimulatedSensor(1));
                Ports = new List<VirtualComPort> { port };
            }
        }

        internal static VirtualComPort FindPort(int number)
        {
            return Ports.FirstOrDefault(p => p.Number == number && !p.Unplugged);
        }
    }

    public class VirtualComPort
    {
        public VirtualComPort(uint number)
        {
            Number = number;
            FriendlyName = SimulatedDevice.DefaultProduct + " (COM" + number + ")";
        }

        public uint Number { get; }
        public string FriendlyName { get; set; }
        public string ManufacturerName { get; set; } = SimulatedDevice.DefaultManufacturer;
        public string ProductName { get; set; } = SimulatedDevice.DefaultProduct;
        /// <summary>Held by another program: listed only when all ports are asked for, cannot be opened.</summary>
        public bool Busy { get; set; }
        /// <summary>Pulled out: not listed, and every call on it fails.</summary>
        public bool Unplugged { get; set; }
        /// <summary>Firmware of the wireless adapter (ArcWi pivot) behind this port.</summary>
        public string AdapterFirmwareVersion { get; set; } = "1.0.0";
        public List<SimulatedSensor> Sensors { get; } = new List<SimulatedSensor>();
        internal AbstractCommunication OpenedBy;
    }

    /// <summary>
    /// A Modbus sensor. It answers only when the port is opened with its serial settings. Registers hold
    /// 16 bits each; text is stored as the program writes it (each register's two bytes swapped).
    /// </summary>
    public class SimulatedSensor
    {
        public const uint MeasuringPointRegister = 1600;
        public const int MeasuringPointLength = 32;

        public SimulatedSensor(uint modbusAddress)
        {
            ModbusAddress = modbusAddress;
            ReferenceNumber = "10001";
            SerialNumber = (20000 + modbusAddress).ToString();
            Registers[2048] = 1;
            SetMeasuringPoint("Measuring point " + modbusAddress);
            Measurements.Add(new Measurement { measType = 1, quantity = 1, unit = 1, value = 21.5f });
        }

        public uint ModbusAddress { get; }
        public string ReferenceNumber { get; set; }
        public string SerialNumber { get; set; }
        public string SensorType { get; set; } = "EASYLINE";
        public string FirmwareVersion { get; set; } = "1.0.0";
        public EBaudRate BaudRate { get; set; } = EBaudRate.BR19200;
        public EParity Parity { get; set; } = EParity.None;
        public EStopBit StopBits { get; set; } = EStopBit.Two;
        public Dictionary<uint, ushort> Registers { get; } = new Dictionary<uint, ushort>();
        public List<Measurement> Measurements { get; } = new List<Measurement>();
        public byte[] RecordData { get; set; } = { 1, 2, 3, 4 };

        public void SetMeasuringPoint(string text)
        {
            var bytes = new byte[MeasuringPointLength];
            Encoding.Latin1.GetBytes(text).CopyTo(bytes, 0);
            Write(MeasuringPointRegister, Swap(bytes));
        }

        public string GetMeasuringPoint()
        {
            Read(MeasuringPointRegister, MeasuringPointLength, out var bytes);
            return Encoding.Latin1.GetString(Swap(bytes)).Trim('\0', ' ');
        }

        internal void Write(uint regAddr, byte[] content)
        {
            for (int i = 0; i < content.Length; i += 2)
            {
                Registers[regAddr + (uint)(i / 2)] = (ushort)((content[i] << 8) | (i + 1 < content.Length ? content[i + 1] : 0));
            }
        }

        internal bool Read(uint regAddr, int length, out byte[] content)
        {
            content = new byte[length];
            for (int i = 0; i < length; i += 2)
            {
                if (!Registers.TryGetValue(regAddr + (uint)(i / 2), out var value))
                {
                    content = null;
                    return false;
                }
                content[i] = (byte)(value >> 8);
                if (i + 1 < length)
                {
                    content[i + 1] = (byte)value;
                }
            }
            return true;
        }

        internal SensorProperties ToProperties()
        {
            var properties = new SensorProperties
            {
                rfAddress = new byte[0],
                modbusAddress = ModbusAddress,
                rawReferenceNumber = ReferenceNumber,
                rawSerialNumber = SerialNumber,
                measuringPoint = GetMeasuringPoint(),
                sensorType = SensorType
            };
            properties.measurements.AddRange(Measurements);
            return properties;
        }

        private static byte[] Swap(byte[] data)
        {
            var result = (byte[])data.Clone();
            for (int i = 0; i + 1 < result.Length; i += 2)
            {
                (result[i], result[i + 1]) = (result[i + 1], result[i]);
            }
            return result;
        }
    }
}
