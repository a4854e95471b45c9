using Gallerel.Libraries.Contracts.DataContracts;
using Newtonsoft.Json;

namespace Gallerel.Agent.Azure.Models.Settings.Abstracts
{
    /// <summary>
    /// Execution count and run duration thresholds over a lookback period; -1 switches a threshold
    /// off. Durations are in milliseconds.
    /// </summary>
    public abstract class ExecutionAndDurationSettings
    {
        public LookbackTimeSpanEnum LookbackTimeSpan { get; set; } = LookbackTimeSpanEnum.P15M;

        /// <summary>
        /// The lookback period in minutes as it was last worked out for an evaluation.
        /// </summary>
        [JsonIgnore]
        public double LookbackTimeInMinutes { get; set; }

        public int MinExecutionCountWarning { get; set; } = -1;
        public int MinExecutionCountError { get; set; } = -1;
        public int MaxExecutionCountWarning { get; set; } = -1;
        public int MaxExecutionCountError { get; set; } = -1;
        public int DurationWarning { get; set; } = -1;
        public int DurationError { get; set; } = -1;
    }

    /// <summary>
    /// Thresholds where a number of runs over the duration thresholds is tolerated before the
    /// resource is rated.
    /// </summary>
    public abstract class ExecutionAndDurationSettingsWithTolerance : ExecutionAndDurationSettings
    {
        public bool EnableRunDurationTolerance { get; set; }
        public int AllowedThresholdExceedCount { get; set; } = -1;

        /// <summary>
        /// The status of a pipeline whose runs exceed the duration thresholds no more often than
        /// AllowedThresholdExceedCount.
        /// </summary>
        public ResourceStatusCode InterimStatusCode { get; set; } = ResourceStatusCode.Warning;
    }
}
