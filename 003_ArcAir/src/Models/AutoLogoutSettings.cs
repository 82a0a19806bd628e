/*
 * JSON-mapped auto logout settings: an enable flag and a count of minutes.
 */
using Newtonsoft.Json;

namespace ArcAir.Models
{
    public class AutoLogoutSettings
    {
        [JsonPropertyAttribute("isAutoLogoutEnabled")]
        public bool IsAutoLogoutEnabled { get; set; }

        [JsonPropertyAttribute("autoLogoutMinutes")]
        public int AutoLogoutMinutes { get; set; }
    }
}
