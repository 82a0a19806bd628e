// Part of the simulated Bluetooth radio behind this stand-in of the WinRT Bluetooth API (not part of that API):
// a simulated BLE sensor that also takes firmware the way the program sends it over the send characteristic.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Windows.Devices.Bluetooth.Simulation
{
    /// <summary>
    /// A SimulatedBleSensor that takes firmware. A 72-byte package comes as four parts [0x40+i, package
    /// number, 18 bytes]; the fourth is answered [0x43, package number, 6] (ACK). A package of 34 × C0 DE and
    /// the CRC-32 (polynomial 04C11DB7, start FFFFFFFF, most significant byte first) of the packages before it
    /// ends the transfer: if the CRC matches, the sensor takes the image and its firmware version (registers
    /// 1032–1039) becomes the image's first 16 bytes; if not, it answers 21 (NAK) and drops the image.
    /// </summary>
    public class SimulatedFirmwareSensor : SimulatedBleSensor
    {
        private readonly List<byte> _package = new List<byte>();
        private readonly List<byte> _image = new List<byte>();

        public SimulatedFirmwareSensor(ulong address, Guid service, Guid send, Guid receive)
            : base(address, service, send, receive)
        {
        }

        /// <summary>The image the sensor took last, or null.</summary>
        public byte[] Firmware { get; private set; }

        public override byte[] Answer(byte[] request)
        {
            if (request.Length != 20 || request[0] < 0x40 || request[0] > 0x43)
            {
                return base.Answer(request);
            }

            if (request[0] == 0x40)
            {
                _package.Clear();
            }
            _package.AddRange(request.Skip(2));
            if (request[0] != 0x43)
            {
                return null;
            }

            byte status = 6;
            if (_package.Take(68).SequenceEqual(Enumerable.Range(0, 68).Select(i => (byte)(i % 2 == 0 ? 0xC0 : 0xDE))))
            {
                var crc = Crc32(_image);
                if (_package.Skip(68).SequenceEqual(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }))
                {
                    Firmware = _image.ToArray();
                    for (uint i = 0; i < 8; i++)
                    {
                        Registers[1032 + i] = (ushort)((Firmware[2 * i] << 8) | Firmware[2 * i + 1]);
                    }
                }
                else
                {
                    status = 21;
                }
                _image.Clear();
            }
            else
            {
                _image.AddRange(_package);
            }
            return new byte[] { 0x43, request[1], status };
        }

        private static uint Crc32(IEnumerable<byte> data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= (uint)b << 24;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
                }
            }
            return crc;
        }
    }
}
