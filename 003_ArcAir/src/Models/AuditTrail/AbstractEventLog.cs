/*
 * Base record for audit trail entries, mapping each property to a camelCase JSON name through
 * Newtonsoft attributes; EventLog and ReportEventLog extend it with a measuring point and a
 * validity flag.
 */
using Newtonsoft.Json;
using System;

namespace ArcAir.Models.AuditTrail
{
    public class AbstractEventLog
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("eventName")]
        public String EventName { get; set; }

        [JsonProperty("userId")]
        public String UserId { get; set; }

        [JsonProperty("changedData")]
        public String ChangedData { get; set; }

        [JsonProperty("source")]
        public String Source { get; set; }

        /// <summary>
        /// Holds a JSON string; EventLog parses its measuringPoint value from it.
        /// </summary>
        [JsonProperty("detailInfo")]
        public String DetailInfo { get; set; }

        [JsonProperty("comment")]
        public String Comment { get; set; }

        [JsonProperty("information")]
        public String Information { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }
    }
}
