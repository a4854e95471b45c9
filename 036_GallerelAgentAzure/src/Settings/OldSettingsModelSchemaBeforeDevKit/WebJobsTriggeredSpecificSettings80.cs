/*
 * One triggered WebJob located by Name, ResourceGroupName and WebSite, with integer durations and
 * string time spans, and its strings default to empty.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public sealed class WebJobsTriggeredSpecificSettings80
	{
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Both durations default to 0 here, as neither has an initializer.
		/// </summary>
		public int DurationWarning { get; set; }

		public int DurationError { get; set; }

		public int TimeEvaluationType { get; set; }

		public string ResourceGroupName { get; set; } = string.Empty;

		public string WebSite { get; set; } = string.Empty;

		public string ErrorTimeSpan { get; set; } = string.Empty;

		public string WarningTimeSpan { get; set; } = string.Empty;
	}
}
