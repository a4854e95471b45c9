/*
 * JSON shape for one workflow's thresholds, with camel-case Newtonsoft.Json names. It carries the
 * same lookback window and warning and error limits as ExecutionAndDurationSettings. It adds a
 * flag for falling back to global thresholds and a clear time.
 */
using Gallerel.Agent.AzureLogicApps.Models.Settings.Enum;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Models.Data
{
    public class WorkflowThresholds
    {
        [JsonProperty("useGlobalThresholds")]
        public bool UseGlobalThresholds { get; set; }

        /// <summary>
        /// Uses the same LookbackTimeSpanEnum as the settings base class.
        /// </summary>
        [JsonProperty("lookbackTimeSpan")]
        public LookbackTimeSpanEnum LookbackTimeSpan { get; set; }

        /// <summary>
        /// Kept as a string, so deserialization neither parses nor validates the date.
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

        [JsonProperty("maxInvocationCountWarning")]
        public int MaxInvocationCountWarning { get; set; }

        [JsonProperty("maxInvocationCountError")]
        public int MaxInvocationCountError { get; set; }

        [JsonProperty("durationError")]
        public int DurationError { get; set; }

        [JsonProperty("durationWarning")]
        public int DurationWarning { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
