/*
 * JSON model of one stored report: its type and time, the user, the sensor and measuring point,
 * and its print, view and approval state.
 */
namespace ArcAir.BusinessLogic.Reports.Models
{
    using System;
    using Newtonsoft.Json;

    public class Report
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("reportType")]
        public int ReportType { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("sensorGuid")]
        public string SensorGuid { get; set; }

        [JsonProperty("sensorId")]
        public string SensorId { get; set; }

        [JsonProperty("sensorType")]
        public string SensorType { get; set; }

        [JsonProperty("measuringPoint")]
        public string MeasuringPoint { get; set; }

        [JsonProperty("arcViewSn")]
        public string ArcViewSn { get; set; }

        /// <summary>
        /// Printed, IsSingleUse, Active and Viewed can be null when a value is absent, while
        /// IsInAirVerification defaults to false.
        /// </summary>
        [JsonProperty("printed")]
        public bool? Printed { get; set; }

        [JsonProperty("isSingleUse")]
        public bool? IsSingleUse { get; set; }

        /// <summary>
        /// Kept as a plain number, unlike the DateTime values in Timestamp and ApproveTimeStamp.
        /// </summary>
        [JsonProperty("printDate")]
        public long PrintDate { get; set; }

        [JsonProperty("active")]
        public bool? Active { get; set; }

        [JsonProperty("viewed")]
        public bool? Viewed { get; set; }

        [JsonProperty("approvedBy")]
        public string ApprovedBy { get; set; }

        [JsonProperty("approveTimeStamp")]
        public DateTime? ApproveTimeStamp { get; set; }

        [JsonProperty("isInAirVerification")]
        public bool IsInAirVerification { get; set; }

        [JsonProperty("unitMap")]
        public string UnitMap { get; set; }
    }
}
