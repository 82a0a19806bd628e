/*
 * Target type for parsing an event's DetailInfo JSON into its measuringPoint value.
 */
using Newtonsoft.Json;

namespace ArcAir.Models.AuditTrail
{
    class DetailInformation
    {
        [JsonProperty("measuringPoint")]
        public string MeasuringPoint { get; set; }
    }
}
