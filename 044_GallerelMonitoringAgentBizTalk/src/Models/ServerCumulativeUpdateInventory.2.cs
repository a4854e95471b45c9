/*
 * Summarizes the cumulative updates found on one server: a lookup status and message, the
 * installed updates, the latest known update number and whether the server matches it. Several
 * read-only properties re-select the newest installed update on each read, ordering by update
 * number and then install date. They format its name, version and install time, falling back to
 * "N/A". Others derive an element id limited to letters, digits and underscores, a Font Awesome
 * icon class, and a 0/1 sort value.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Libraries.Contracts.DataContracts;

public class ServerCumulativeUpdateInventory
{
    public ServerCumulativeUpdateInventory()
    {
        this.InstalledCumulativeUpdates = new List<BizTalkCumulativeUpdate>();
    }

    public string ServerName { get; set; }

    public ResourceStatusCode Status { get; set; }
    public string StatusMessage { get; set; }
    public List<BizTalkCumulativeUpdate> InstalledCumulativeUpdates { get; set; }

    public int LatestCumulativeUpdateNumber { get; set; }

    public bool IsLatestMatch { get; set; }

    public string DiagnosticsPath { get; set; }

    public string LatestCumulativeUpdateDisplayName
    {
        get
        {
            // The highest CumulativeUpdateNumber wins, and ties go to the later InstalledOnUtc.
            // Descending order puts null dates last, so among updates 5, 7 with no date and 7
            // dated, the dated 7 is chosen. An empty list gives null, and so "N/A".
            var latest = this.InstalledCumulativeUpdates
                .OrderByDescending(x => x.CumulativeUpdateNumber)
                .ThenByDescending(x => x.InstalledOnUtc)
                .FirstOrDefault();

            return latest?.DisplayName ?? "N/A";
        }
    }

    public string LatestDisplayVersion
    {
        get
        {
            var latest = this.InstalledCumulativeUpdates
                .OrderByDescending(x => x.CumulativeUpdateNumber)
                .ThenByDescending(x => x.InstalledOnUtc)
                .FirstOrDefault();

            // Uses the same choice as the display name. A chosen update whose version is null,
            // empty or whitespace reports "N/A" instead of using an older update's version.
            return !string.IsNullOrWhiteSpace(latest?.DisplayVersion) ? latest.DisplayVersion : "N/A";
        }
    }

    public string DiagnosticsCopyElementId
    {
        get
        {
            var sourceName = string.IsNullOrWhiteSpace(this.ServerName) ? "unknown" : this.ServerName;
            // Every character other than an ASCII letter, digit or underscore becomes an
            // underscore, e.g. "APP-01.local" gives "cuDiagnosticsPath_APP_01_local".
            var safe = Regex.Replace(sourceName, "[^a-zA-Z0-9_]", "_");
            return $"cuDiagnosticsPath_{safe}";
        }
    }

    public DateTime? LatestInstalledOnUtc
    {
        get
        {
            // The whole list is reordered on every read, and LatestInstalledOnIso and
            // LatestInstalledOnUtcText each call this getter twice.
            var latest = this.InstalledCumulativeUpdates
                .OrderByDescending(x => x.CumulativeUpdateNumber)
                .ThenByDescending(x => x.InstalledOnUtc)
                .FirstOrDefault();

            return latest?.InstalledOnUtc;
        }
    }

    public string LatestInstalledOnIso
    {
        get { return this.LatestInstalledOnUtc.HasValue ? DateTime.SpecifyKind(this.LatestInstalledOnUtc.Value, DateTimeKind.Utc).ToString("o") : null; }
    }

    public string LatestInstalledOnUtcText
    {
        // The stored value is relabelled as UTC without shifting it, then formatted as 24-hour
        // text; no install date gives "N/A".
        get { return this.LatestInstalledOnUtc.HasValue ? DateTime.SpecifyKind(this.LatestInstalledOnUtc.Value, DateTimeKind.Utc).ToString("yyyy-MM-dd HH:mm:ss") : "N/A"; }
    }

    /// <summary>
    /// For DataTables sorting by icon - returns FA6 icon class string (non-viewmodel use).
    /// </summary>
    public string LatestMatchStatusIcon
    {
        get
        {
            // NotFound takes precedence, so a server that was not found shows the dark icon even
            // when IsLatestMatch is true.
            if (this.Status == ResourceStatusCode.NotFound)
            {
                return "fa-times-hexagon text-dark";
            }

            return this.IsLatestMatch ? "fa-check-circle text-success" : "fa-triangle-exclamation text-warning";
        }
    }

    /// <summary>
    /// Integer version of IsLatestMatch for DataTables sorting (1 = match, 0 = outdated).
    /// </summary>
    public int IsLatestMatchValue => this.IsLatestMatch ? 1 : 0;
}
