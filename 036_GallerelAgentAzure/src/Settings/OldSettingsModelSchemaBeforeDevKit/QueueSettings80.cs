/*
 * Queue settings with a list of per-queue entries, exclude filters, quota and limit integers, and
 * time spans held as strings.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	using System.Collections.Generic;

	public sealed class QueueSettings80
	{
		public bool Enabled { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Neither this nor ExcludeFilters has an initializer, so both lists are null unless set.
		/// </summary>
		public List<SpecificQueueSettings80> SpecificQueues { get; set; }

		public List<ExcludeFilter80> ExcludeFilters { get; set; }

		public int ErrorQuota { get; set; }

		public int EvaluationType { get; set; }

		public int WarningQuota { get; set; }

		public int ErrorLimit { get; set; }

		public int WarningLimit { get; set; }

		public string ErrorTimeSpan { get; set; } = string.Empty;

		public string WarningTimeSpan { get; set; } = string.Empty;
	}
}
