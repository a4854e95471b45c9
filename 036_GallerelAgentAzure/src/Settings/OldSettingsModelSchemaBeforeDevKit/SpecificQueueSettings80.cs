/*
 * Per-queue counterpart of QueueSettings80 with the same quota, limit, evaluation and time-span
 * fields, keyed by Name.
 */
using Gallerel.Agent.Azure.Settings.Enums;

namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public sealed class SpecificQueueSettings80
	{
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// This is null when unset, unlike Name and the time-span strings.
		/// </summary>
		public string Description { get; set; }

		public bool Enabled { get; set; }

		public int ErrorQuota { get; set; }

		public int EvaluationType { get; set; }

		public int WarningQuota { get; set; }

		public int ErrorLimit { get; set; }

		public int WarningLimit { get; set; }

		public string ErrorTimeSpan { get; set; } = string.Empty;

		public string WarningTimeSpan { get; set; } = string.Empty;
	}
}
