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
        public static byte[] ExchangeByteArrayOneByOne(byte[] data, int start, int length)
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
    }
}
