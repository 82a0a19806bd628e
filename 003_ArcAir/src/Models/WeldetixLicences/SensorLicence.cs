/*
 * JSON model of one licence, holding an integer id, a raw sensor id, a serial number and a licence
 * type; an absent licenceId deserializes as 0.
 */
using Newtonsoft.Json;

namespace ArcAir.Models.WeldetixLicences
{
    public class SensorLicence
    {
        public SensorLicence()
        {

        }

        [JsonProperty("licenceId")]
        public int LicenceId { get; set; }

        [JsonProperty("rawSensorId")]
        public string RawSensorId { get; set; }

        [JsonProperty("sensorSerialNumber")]
        public string SensorSerialNumber { get; set; }

        [JsonProperty("licenceType")]
        public string LicenceType { get; set; }
    }
}
