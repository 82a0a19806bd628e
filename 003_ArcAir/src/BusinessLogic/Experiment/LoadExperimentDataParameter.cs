/*
 * Read-only JSON payload naming an experiment, an interval start, an interval step and a point
 * limit; all four values are set in its only constructor and cannot change afterwards.
 */
namespace ArcAir.BusinessLogic.Experiment
{
    using Newtonsoft.Json;

    public class LoadExperimentDataParameter
    {
        public LoadExperimentDataParameter(string experimentId, int intervalStart, int maxNumberOfDataPoints, int intervalStep)
        {
            this.ExperimentId = experimentId;
            this.IntervalStart = intervalStart;
            this.MaxNumberOfDataPoints = maxNumberOfDataPoints;
            this.IntervalStep = intervalStep;
        }

        [JsonProperty("experimentId")]
        public string ExperimentId { get; private set; }

        [JsonProperty("intervalStart")]
        public int IntervalStart { get; private set; }

        /// <summary>
        /// Serialised as numberOfDataPoints rather than under the property's own name.
        /// </summary>
        [JsonProperty("numberOfDataPoints")]
        public int MaxNumberOfDataPoints { get; private set; }

        [JsonProperty("intervalStep")]
        public int IntervalStep { get; private set; }
    }
}
