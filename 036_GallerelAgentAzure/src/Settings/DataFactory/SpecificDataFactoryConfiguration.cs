namespace Gallerel.Agent.Azure.Settings.DataFactory
{
	using System;

	using Gallerel.Agent.Azure.Settings.Enums;

	/// <summary>
	/// Per-pipeline settings. The pipeline is given by DataFactoryName and Name within
	/// ResourceGroupName. UseGlobalThresholds starts true and the execution-count thresholds start
	/// at -1. Tolerance is off by default with AllowedThresholdExceedCount at -1. For example, with
	/// a count of 2, more than 2 violations in 30 days gives a warning and more than 4 gives an
	/// error. ClearDateTimeUTC stays null until an operator clears executions, so by default no
	/// earlier metrics are dropped. InterimStatusCode starts empty.
	/// </summary>
	public class SpecificDataFactoryConfiguration
	{
		/// <summary>
		/// Gets or sets the name of the Data Factory containing the pipeline.
		/// </summary>
		public string DataFactoryName { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the name of the Pipeline.
		/// </summary>
		public string Name { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the resource group name.
		/// </summary>
		public string ResourceGroupName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the description for this specific Pipeline.
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets whether to use global Pipeline thresholds.
		/// </summary>
		public bool UseGlobalThresholds { get; set; } = true;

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
		/// Gets or sets whether to enable run duration tolerance for this specific Pipeline.
		/// When enabled, the system compares actual duration with previous 30 days of runs.
		/// If more than AllowedThresholdExceedCount threshold violations in last 30 days: Warning
		/// If more than (AllowedThresholdExceedCount * 2) threshold violations in last 30 days: Error
		/// </summary>
		public bool EnableRunDurationTolerance { get; set; } = false;

		/// <summary>
		/// Gets or sets the allowed threshold exceed count for run duration tolerance for this specific Pipeline.
		/// Represents the number of times the duration threshold can be exceeded in the last 30 days.
		/// If this value is exceeded once, warning is shown. If exceeded twice, error is shown.
		/// </summary>
		public int AllowedThresholdExceedCount { get; set; } = -1;

		/// <summary>
		/// Gets or sets the output status code to set when Pipeline is running (InProgress or Queued) for this specific Pipeline.
		/// </summary>
		public string InterimStatusCode { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the timestamp when executions were cleared by operator (UTC).
		/// When set, all execution metrics before this timestamp are ignored in monitoring calculations.
		/// </summary>
		public DateTime? ClearDateTimeUTC { get; set; }
	}
}
