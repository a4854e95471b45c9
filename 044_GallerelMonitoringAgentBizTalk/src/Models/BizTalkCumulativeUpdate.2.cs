/*
 * Holds one cumulative update installed on a server. Its install time is also offered in two
 * read-only forms, an ISO 8601 round-trip string and readable UTC text.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;

public class BizTalkCumulativeUpdate
{
    public string DisplayName { get; set; }
    public string KbArticle { get; set; }
    public int CumulativeUpdateNumber { get; set; }
    public string DisplayVersion { get; set; }
    public string InstallLocation { get; set; }
    public string DiagnosticsLogPath { get; set; }
    public DateTime? InstalledOnUtc { get; set; }

    public string InstalledOnIso
    {
        get { return this.InstalledOnUtc.HasValue ? DateTime.SpecifyKind(this.InstalledOnUtc.Value, DateTimeKind.Utc).ToString("o") : null; }
    }

    public string InstalledOnUtcText
    {
        // Unlike InstalledOnIso, this returns "N/A" rather than null when no date is known.
        // SpecifyKind only relabels the stored value as UTC and does not shift it.
        get { return this.InstalledOnUtc.HasValue ? DateTime.SpecifyKind(this.InstalledOnUtc.Value, DateTimeKind.Utc).ToString("yyyy-MM-dd HH:mm:ss") : "N/A"; }
    }
}
