/*
 * JSON model whose only content is a string array under the key "dsn".
 */
using Newtonsoft.Json;
using System;

namespace ArcAir.Models.MultiVariateDataAnalysis
{
    public class Meta
    {

        public Meta() { }

        [JsonProperty("dsn")]
        public String[] Dsn { get; set; }
    }
}
