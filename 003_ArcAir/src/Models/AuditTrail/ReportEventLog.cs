/*
 * Audit entry variant whose measuring point and validity flag are plain settable values rather
 * than derived ones.
 */
using Newtonsoft.Json;

namespace ArcAir.Models.AuditTrail
{
    class ReportEventLog : AbstractEventLog
    {
        [JsonProperty("measuringPoint")]
        public string MeasuringPoint { get; set; }

        [JsonProperty("isValid")]
        public bool IsValid { get; set; }
    }
}
