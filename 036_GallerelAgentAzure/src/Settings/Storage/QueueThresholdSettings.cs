/*
 * Threshold fields shared by QueueSettings and SpecificQueueSettings: quotas, count limits
 * defaulting to 100 for warnings and 500 for errors, TimeSpan limits, an evaluation type and
 * exclude filters.
 */
namespace Gallerel.Agent.Azure.Settings.Storage;

using System;
using System.Collections.Generic;

using Gallerel.Agent.Azure.Settings.Enums;

public class QueueThresholdSettings
	{
		#region Properties

		public bool Enabled { get; set; } = true;
		public string Description { get; set; } = string.Empty;
		public int WarningQuota { get; set; }
		public int ErrorQuota { get; set; }
		
		public int WarningLimit { get; set; } = 100;
		public int ErrorLimit { get; set; } = 500;
		/// <summary>
		/// TimeSpan.Parse reads "1.00:00:00" as days.hours:minutes:seconds, so the warning span is
		/// one day and the error span below is two days.
		/// </summary>
		public TimeSpan WarningTimeSpan { get; set; } = TimeSpan.Parse("1.00:00:00");
		public TimeSpan ErrorTimeSpan { get; set; } = TimeSpan.Parse("2.00:00:00");
		public EvaluationType EvaluationType { get; set; }
	public List<QueueExcludeFilter> ExcludeFilters { get; set; } = [];

	#endregion
}
