/*
 * JSON model pairing an experiment id with a list of MinMaxInformation entries, both filled
 * through their attributed private setters.
 */
namespace ArcAir.BusinessLogic.Experiment
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class TotalMinMaxParameter
    {
        [JsonProperty("experimentId")]
        public string ExperimentId { get; private set; }

        [JsonProperty("sensorMinMaxInformationList")]
        public List<MinMaxInformation> SensorMinMaxInformationList { get; private set; }
    }
}
