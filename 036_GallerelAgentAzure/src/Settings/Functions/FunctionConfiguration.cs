namespace Gallerel.Agent.Azure.Settings.Functions
{
	using System.Collections.Generic;
	using Gallerel.Agent.Azure.Settings.Enums;

	/// <summary>
	/// Global function monitoring settings. The four execution-count thresholds start at -1, below
	/// any real count. Durations default to 5000 and 10000 ms, which is a warning at 5 s and an
	/// error at 10 s. ExcludeFilters and SpecificFunctions start as empty lists, so they are
	/// non-null after construction unless a setter or deserializer assigns null.
	/// </summary>
	public class FunctionConfiguration
	{
		/// <summary>
		/// Gets or sets whether Function monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Gets or sets whether Azure Monitoring for Function monitoring is enabled.
		/// </summary>
		public bool AzureMonitoringIsEnabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the description for Function monitoring.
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
		/// Gets or sets the function exclusion filters.
		/// </summary>
		public List<FunctionExcludeFilter> ExcludeFilters { get; set; } = new List<FunctionExcludeFilter>();

		/// <summary>
		/// Gets or sets the specific function configurations.
		/// </summary>
		public List<SpecificFunctionConfiguration> SpecificFunctions { get; set; } = new List<SpecificFunctionConfiguration>();
	}
}
