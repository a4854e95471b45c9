/*
 * Describes one cumulative update by display name, KB article, number, version, install and log
 * paths, and install time, with two text forms of that time.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// A BizTalk Server Cumulative Update installation discovered from the Windows registry.
	/// </summary>
	public class BizTalkCumulativeUpdate
	{
		public string DisplayName { get; set; }

		public string KbArticle { get; set; }

		public int CumulativeUpdateNumber { get; set; }

		public string DisplayVersion { get; set; }

		public string InstallLocation { get; set; }

		public string DiagnosticsLogPath { get; set; }

		/// <summary>InstalledOn value in UTC when parsed.</summary>
		public DateTime? InstalledOnUtc { get; set; }

		/// <summary>
		/// SpecifyKind marks the stored value as UTC, so the round-trip "o" text always ends in Z
		/// even if the value was stored with Unspecified kind; a missing time gives null.
		/// </summary>
		public string InstalledOnIso => InstalledOnUtc.HasValue
			? DateTime.SpecifyKind(InstalledOnUtc.Value, DateTimeKind.Utc).ToString("o")
			: null;

		/// <summary>
		/// Uses a fixed year-month-day, 24-hour pattern with no zone marker, and shows "N/A" when
		/// no install time was parsed.
		/// </summary>
		public string InstalledOnUtcText => InstalledOnUtc.HasValue
			? DateTime.SpecifyKind(InstalledOnUtc.Value, DateTimeKind.Utc).ToString("yyyy-MM-dd HH:mm:ss")
			: "N/A";
	}
}
