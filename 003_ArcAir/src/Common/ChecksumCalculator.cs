using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ArcAir.Models.AuditTrail;

namespace ArcAir.Common
{
    public static class ChecksumCalculator
    {
        /// <summary>
        /// SHA-256 over every file of the folder and its subfolders, as 64 hex characters: each file's
        /// path relative to the folder, then its content, in ordinal order of the paths. A missing folder throws.
        /// </summary>
        public static string CalculateFolderChecksum(string folder)
        {
            using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    sha.AppendData(Encoding.UTF8.GetBytes(Path.GetRelativePath(folder, file)));
                    sha.AppendData(File.ReadAllBytes(file));
                }

                return Convert.ToHexString(sha.GetHashAndReset());
            }
        }

        /// <summary>
        /// MD5 of the UTF-8 text as 32 hex characters.
        /// </summary>
        public static string CalculateMvdaFileChecksum(string json)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(json)));
        }

        /// <summary>
        /// How an audit-trail entry's time is stored and checksummed, so that a stored entry checks out.
        /// </summary>
        public const string AuditTrailTimestampFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>
        /// SHA-256 as hex over the entry's stored fields, each followed by a unit separator.
        /// </summary>
        public static string CalculateAuditTrailChecksum(AbstractEventLog eventLog)
        {
            var text = new StringBuilder();
            foreach (var field in new[]
            {
                eventLog.Id.ToString(), eventLog.Timestamp.ToString(AuditTrailTimestampFormat, CultureInfo.InvariantCulture), eventLog.EventName,
                eventLog.UserId, eventLog.ChangedData, eventLog.Source, eventLog.DetailInfo, eventLog.Comment, eventLog.Information,
            })
            {
                text.Append(field).Append('\u001f');
            }

            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString())));
        }
    }
}
