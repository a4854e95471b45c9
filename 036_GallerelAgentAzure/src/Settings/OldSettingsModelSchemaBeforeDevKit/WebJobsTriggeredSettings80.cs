/*
 * Triggered-WebJob settings with string time spans, integer durations and a list of per-job
 * entries.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	using System.Collections.Generic;

	public sealed class WebJobsTriggeredSettings80
	{
		public bool Enabled { get; set; }

		public string ErrorTimeSpan { get; set; } = string.Empty;

		public string WarningTimeSpan { get; set; } = string.Empty;

		/// <summary>
		/// This list is null unless set, since it has no initializer.
		/// </summary>
		public List<WebJobsTriggeredSpecificSettings80> SpecificWebJobs { get; set; }

		public int DurationWarning { get; set; }

		public int DurationError { get; set; }

		public int TimeEvaluationType { get; set; }
	}
}
