/*
 * Holds a report's branding and company address settings as plain strings. Newtonsoft.Json reads
 * and writes each one under the camelCase name in its JsonProperty attribute, so renaming a C#
 * property leaves the JSON shape unchanged.
 */
using Newtonsoft.Json;

namespace ArcAir.BusinessLogic.Reports.Models {
    public class ReportSettings {
        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }

        /// <summary>
        /// ReportLogo and ReportLogoName are separate JSON fields, and nothing here keeps them
        /// consistent with each other.
        /// </summary>
        [JsonProperty("reportLogo")]
        public string ReportLogo { get; set; }

        [JsonProperty("reportLogoName")]
        public string ReportLogoName { get; set; }

        [JsonProperty("notice")]
        public string Notice { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }
}
