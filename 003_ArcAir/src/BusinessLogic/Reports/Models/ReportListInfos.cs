/*
 * JSON model with a current list name, a hint text and a report type number.
 */
namespace ArcAir.BusinessLogic.Reports.Models
{
    using Newtonsoft.Json;

    public class ReportListInfos
    {
        [JsonProperty("currentList")]
        public string CurrentList { get; set; }

        [JsonProperty("hintText")]
        public string HintText { get; set; }

        [JsonProperty("reportType")]
        public int ReportType { get; set; }
    }
}
