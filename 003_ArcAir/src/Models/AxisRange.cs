using Newtonsoft.Json;
using System;

namespace ArcAir.Models
{
    /// <summary>
    /// Class <c>AxisRange</c> models axis range for measuring values. Includes Value and Unit.
    /// </summary>
    public class AxisRange
    {
        [JsonPropertyAttribute("unit")]
        public String Unit
        { get; set; }

        /// <summary>
        /// Nullable so an axis bound can be left unset and omitted.
        /// </summary>
        [JsonPropertyAttribute("value")]
        public float? Value
        { get; set; }
    }
}
