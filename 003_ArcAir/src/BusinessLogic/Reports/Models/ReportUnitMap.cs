/*
 * Pairs a sensor's identifying fields with a UnitMap string, and Newtonsoft.Json reads and writes
 * each field under its camelCase JsonProperty name.
 */
using Newtonsoft.Json;

namespace ArcAir.BusinessLogic.Reports.Models {
    public class ReportUnitMap {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("sensorId")]
        public string SensorId { get; set; }

        [JsonProperty("sensorType")]
        public string SensorType { get; set; }

        [JsonProperty("measuringPoint")]
        public string MeasuringPoint { get; set; }

        [JsonProperty("unitMap")]
        public string UnitMap { get; set; }
    }
}
