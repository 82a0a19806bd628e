/*
 * JSON wrapper holding one ValidationRegister under the key registerData.
 */
namespace ArcAir.BusinessLogic.Reports.Models
{
    using Newtonsoft.Json;

    public class ReportData
    {
        [JsonProperty("registerData")]
        public ValidationRegister RegisterData { get; set; }
    }
}
