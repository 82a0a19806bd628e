using System;
using System.Linq;
using System.Text;

namespace Arc.Communication.Common
{
    /// <summary>
    /// Byte and text conversions of sensor register contents.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Swaps the two bytes of each 16-bit register in data[start..start+length); an odd last byte
        /// stays as it is. Modbus sends register text high byte first.
        /// </summary>
        public static byte[] ExchangeByteArrayOneByOne(this byte[] data, int start, int length)
        {
            var result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int pair = (i % 2 == 0) ? i + 1 : i - 1;
                result[i] = data[start + (pair < length ? pair : i)];
            }
            return result;
        }

        /// <summary>
        /// The encoding of text stored in sensors and of the files written from sensor data.
        /// </summary>
        public static Encoding GetSensorEncoding()
        {
            return Encoding.Latin1;
        }

        // Numbers in sensor frames and registers are big-endian (index 0 most significant).

        public static byte[] ULongToByteArray(this ulong value) => BigEndian(BitConverter.GetBytes(value));

        public static ulong ByteArrayToULong(this byte[] data, int start) => BitConverter.ToUInt64(BigEndian(data, start, 8), 0);

        public static byte[] UIntToByteArray(this uint value) => BigEndian(BitConverter.GetBytes(value));

        public static uint ByteArrayToUInt(this byte[] data, int start) => BitConverter.ToUInt32(BigEndian(data, start, 4), 0);

        public static byte[] UShortToByteArray(this ushort value) => BigEndian(BitConverter.GetBytes(value));

        public static ushort ByteArrayToUShort(this byte[] data, int start) => BitConverter.ToUInt16(BigEndian(data, start, 2), 0);

        public static float ByteArrayToFloat(this byte[] data, int start) => BitConverter.ToSingle(BigEndian(data, start, 4), 0);

        /// <summary>
        /// Swaps the 16-bit words of each 32-bit value in data[start..start+length) (Modbus word order); a copy of
        /// the whole array, the bytes outside that range as they are (SensorFwUpdater reads the swapped range in place).
        /// </summary>
        public static byte[] ExchangeByteArrayPairwise(this byte[] data, int start, int length)
        {
            var result = (byte[])data.Clone();
            for (int i = 0; i < length; i++)
            {
                int word = (i / 2) % 2 == 0 ? i + 2 : i - 2;
                result[start + i] = data[start + (word < length ? word : i)];
            }
            return result;
        }

        /// <summary>
        /// Register text (each register's two bytes high first) to a string, without trailing NULs and blanks.
        /// </summary>
        public static string ByteArrayFromModbusRegisterToEncodedString(this byte[] data, int start, int length)
        {
            return GetSensorEncoding().GetString(ExchangeByteArrayOneByOne(data, start, length)).TrimEnd('\0').Trim();
        }

        /// <summary>
        /// The one-byte unit code of a frame as the unit code of a measurement; the codes are taken as they are.
        /// </summary>
        public static uint ExtendUnitByte(byte unit) => unit;

        private static byte[] BigEndian(byte[] bytes) => BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes;

        private static byte[] BigEndian(byte[] data, int start, int length) => BigEndian(data.Skip(start).Take(length).ToArray());
    }
}
