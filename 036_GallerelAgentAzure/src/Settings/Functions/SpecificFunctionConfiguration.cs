namespace Gallerel.Agent.Azure.Settings.Functions
{
	using System;
	using Gallerel.Agent.Azure.Settings.Enums;

	/// <summary>
	/// Per-function settings for one function app in one resource group. Unlike
	/// FunctionConfiguration, DurationWarning and DurationError default to -1 here, not 5000 and
	/// 10000. UseGlobalThresholds starts true. ClearDateTimeUTC is null by default, so no earlier
	/// metrics are cut off until an operator sets it, and the value is meant to be UTC.
	/// </summary>
	public class SpecificFunctionConfiguration
	{
		/// <summary>
		/// Gets or sets the name of the function.
		/// </summary>
		public string Name { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the name of the function app (website).
		/// </summary>
		public string WebSite { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the resource group name.
		/// </summary>
		public string ResourceGroupName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the description for this specific function.
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets whether to use global function monitoring thresholds.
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
		public int DurationWarning { get; set; } = -1;

		/// <summary>
		/// Gets or sets the maximum duration error threshold in milliseconds.
		/// </summary>
		public int DurationError { get; set; } = -1;
		
		/// <summary>
		/// Gets or sets the timestamp when executions were cleared by operator (UTC).
		/// When set, all execution metrics before this timestamp are ignored in monitoring calculations.
		/// </summary>
		public DateTime? ClearDateTimeUTC { get; set; }
	}
}
