/*
 * Holds per-function threshold settings that Json.NET maps to and from camelCase JSON keys:
 * warning and error bounds for maximum and minimum execution counts, duration warning and error
 * levels, a lookback window, a clear time and a flag for using global thresholds instead.
 */
#region using

using Gallerel.Agent.Azure.Models.Settings;
using Newtonsoft.Json;

#endregion

namespace Gallerel.Agent.Azure.Models.Data
{
    public class FunctionThresholds
    {
        [JsonProperty("useGlobalThresholds")]
        public bool UseGlobalThresholds { get; set; }

        [JsonProperty("lookbackTimeSpan")]
        public LookbackTimeSpanEnum LookbackTimeSpan { get; set; }

        /// <summary>
        /// Kept as a plain string; this class does no date parsing.
        /// </summary>
        [JsonProperty("clearDateTimeUTC")]
        public string ClearDateTimeUTC { get; set; }

        [JsonProperty("maxExecutionCountWarning")]
        public int MaxExecutionCountWarning { get; set; }

        [JsonProperty("maxExecutionCountError")]
        public int MaxExecutionCountError { get; set; }

        [JsonProperty("minExecutionCountWarning")]
        public int MinExecutionCountWarning { get; set; }

        [JsonProperty("minExecutionCountError")]
        public int MinExecutionCountError { get; set; }

        [JsonProperty("durationError")]
        public int DurationError { get; set; }

        [JsonProperty("durationWarning")]
        public int DurationWarning { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
