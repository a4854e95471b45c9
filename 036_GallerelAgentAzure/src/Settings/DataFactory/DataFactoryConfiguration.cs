namespace Gallerel.Agent.Azure.Settings.DataFactory
{
	using System.Collections.Generic;
	using Gallerel.Agent.Azure.Settings.Enums;

	/// <summary>
	/// Global pipeline-run settings. Durations default to 5000 and 10000 ms, which is a warning at
	/// 5 s and an error at 10 s, and the execution-count thresholds start at -1. Run-duration
	/// tolerance is off by default and AllowedThresholdExceedCount starts at -1, so turning
	/// tolerance on alone leaves the count at -1. For example, with a count of 3, more than 3
	/// violations in 30 days gives a warning and more than 6 gives an error. InterimStatusCode
	/// starts empty.
	/// </summary>
	public class DataFactoryConfiguration
	{
		/// <summary>
		/// Gets or sets whether Pipeline run monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets whether Pipeline runs monitoring via Azure Monitoring endpoint is enabled.
		/// </summary>
		public bool PipelineRunsMonitoringIsEnabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the description for Pipeline monitoring.
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the lookback timespan.
		/// </summary>
		public LookbackTimeSpan LookbackTimeSpan { get; set; } = LookbackTimeSpan.P15M;

		/// <summary>
		/// Gets or sets the minimum expected execution count for warning threshold.
		/// </summary>
		public int MinExecutionCountWarning { get; set; } = -1;

		/// <summary>
		/// Gets or sets the minimum expected execution count for error threshold.
		/// </summary>
		public int MinExecutionCountError { get; set; } = -1;

		/// <summary>
		/// Gets or sets the maximum allowed execution count warning threshold.
		/// </summary>
		public int MaxExecutionCountWarning { get; set; } = -1;

		/// <summary>
		/// Gets or sets the maximum allowed execution count error threshold.
		/// </summary>
		public int MaxExecutionCountError { get; set; } = -1;

		/// <summary>
		/// Gets or sets the maximum duration warning threshold in milliseconds.
		/// </summary>
		public int DurationWarning { get; set; } = 5000;

		/// <summary>
		/// Gets or sets the maximum duration error threshold in milliseconds.
		/// </summary>
		public int DurationError { get; set; } = 10000;

		/// <summary>
		/// Gets or sets whether to enable run duration tolerance for all pipelines.
		/// When enabled, the system compares actual duration with previous 30 days of runs.
		/// If more than AllowedThresholdExceedCount threshold violations in last 30 days: Warning
		/// If more than (AllowedThresholdExceedCount * 2) threshold violations in last 30 days: Error
		/// </summary>
		public bool EnableRunDurationTolerance { get; set; } = false;
		
		/// <summary>
		/// Gets or sets the allowed threshold exceed count for run duration tolerance.
		/// Represents the number of times the duration threshold can be exceeded in the last 30 days.
		/// If this value is exceeded once, warning is shown. If exceeded twice, error is shown.
		/// </summary>
		public int AllowedThresholdExceedCount { get; set; } = -1;

		/// <summary>
		/// Gets or sets the output status code to set when Pipeline is running (InProgress or Queued).
		/// </summary>
		public string InterimStatusCode { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the specific Pipeline configurations.
		/// </summary>
		public List<SpecificDataFactoryConfiguration> SpecificPipelines { get; set; } = new List<SpecificDataFactoryConfiguration>();
	}
}
