using System;
using System.Security.Cryptography;
using System.Text;

namespace ArcAir.Common
{
    public static class ChecksumCalculator
    {
        /// <summary>
        /// MD5 of the UTF-8 text as 32 hex characters.
        /// </summary>
        public static string CalculateMvdaFileChecksum(string json)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(json)));
        }
    }
}
