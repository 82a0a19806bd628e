/*
 * Computes a CRC-32 over a byte array, most significant bit first, with the generator polynomial
 * 0x04C11DB7 and start value 0xFFFFFFFF. Each call rebuilds the 256-entry lookup table and then
 * runs the bytes through it.
 */
using System;

namespace Arc.Communication.Common
{
    /// <summary>
    /// Class CrcCalculation.
    /// </summary>
    public class CrcCalculation
    {
        private readonly uint[] Crc32Table = new uint[256];

        /// <summary>
        /// Crc32s the ethernet.
        /// </summary>
        /// <param name="dataArray">The data array.</param>
        /// <param name="dataLength">Length of the data.</param>
        /// <returns>System.UInt32.</returns>
        public uint Crc32Ethernet(byte[] dataArray, int dataLength)
        {
            uint crc = 0xFFFFFFFF;
            this._generateCrcTable(0x04c11db7);

            // Only the first dataLength bytes are read. A length of 0 returns 0xFFFFFFFF
            // unchanged, and a length past the array end throws.
            for (uint i = 0; i < dataLength; i++)
            {
                byte b = (byte)(dataArray[i] ^ (crc >> 24));
                crc = (Crc32Table[b] ^ (crc << 8)) & 0xFFFFFFFF;
            }

            return crc;
        }

        /*
         * Generates the table used for CRC-32 ethernet calculation
         */
        private void _generateCrcTable(uint dwPolynomial)
        {
            for (int i = 0; i < 256; i++)
            {
                // For i ≥ 128 the int shift turns negative and sign-extends to long, so i = 0x80
                // gives -2147483648; the mask restores 0x80000000.
                long entry = ((long)(i << 24) & 0xFFFFFFFF);
                for (int j = 8; j > 0; j--)
                {
                    if (0 < (entry & 0x80000000))
                    {
                        entry = ((entry << 1) ^ dwPolynomial) & 0xFFFFFFFF;
                    }
                    else
                    {
                        entry = ((entry << 1) & 0xFFFFFFFF);
                    }
                }
                this.Crc32Table[i] = (uint)entry;
            }
        }
    }
}
