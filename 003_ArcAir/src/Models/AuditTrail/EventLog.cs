/*
 * Audit entry whose measuring point is derived from DetailInfo and whose validity is recomputed
 * from a checksum on every read.
 */
using ArcAir.Common;
using Newtonsoft.Json;

namespace ArcAir.Models.AuditTrail
{
    public class EventLog : AbstractEventLog
    {
        [JsonPropertyAttribute("measuringPoint")]
        public string MeasuringPoint { get => GetMeasuringPoint(); }

        /// <summary>
        /// Excluded from JSON, so only the derived isValid flag reaches serialized output.
        /// </summary>
        [JsonIgnore]
        public string Checksum { get; set; }

        [JsonProperty("isValid")]
        public bool IsValid
        {
            get
            {
                // Recomputed on each get and compared case-insensitively, so a stored "AB12"
                // matches a computed "ab12".
                var newChecksum = ChecksumCalculator.CalculateAuditTrailChecksum(this);
                return string.Equals(Checksum, newChecksum, System.StringComparison.OrdinalIgnoreCase);
            }
        }

        public string GetMeasuringPoint()
        {
            // For DetailInfo {"measuringPoint":"P1"} this returns "P1"; a null DetailInfo, a JSON
            // null or an empty value gives an empty string.
            var detailInfo = DetailInfo == null ? null : JsonConvert.DeserializeObject<DetailInformation>(DetailInfo);
            if (detailInfo != null && !string.IsNullOrEmpty(detailInfo.MeasuringPoint))
            {
                return detailInfo.MeasuringPoint;
            }
            return string.Empty;
        }
    }
}
