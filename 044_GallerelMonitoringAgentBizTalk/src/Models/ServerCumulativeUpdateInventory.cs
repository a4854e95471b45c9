/*
 * Holds one server's installed cumulative update records and derives display values from them for
 * a table view. Every "latest" property sorts InstalledCumulativeUpdates again on each read: the
 * highest CumulativeUpdateNumber wins and ties go to the newest InstalledOnUtc, so all of them
 * describe the same record. Status, IsLatestMatch and LatestCumulativeUpdateNumber are set by the
 * caller and are only read here, mostly to choose icons and sort values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public class ServerCumulativeUpdateInventory
    {
        public ServerCumulativeUpdateInventory()
        {
            // Starting with an empty list lets the latest properties return "N/A" or null instead
            // of throwing when no updates are recorded. Assigning null to the list later would
            // make those getters throw.
            this.InstalledCumulativeUpdates = new List<BizTalkCumulativeUpdate>();
        }

        public string ServerName { get; set; }
        public ResourceStatusCode Status { get; set; }
        public string StatusMessage { get; set; }

        public List<BizTalkCumulativeUpdate> InstalledCumulativeUpdates { get; set; }

        public int LatestCumulativeUpdateNumber { get; set; }

        public bool IsLatestMatch { get; set; }

        public string DiagnosticsPath { get; set; }

        /// <summary>
        /// Gets the latest commutative update display name based on highest CU number and newest install timestamp.
        /// </summary>
        public string LatestCumulativeUpdateDisplayName
        {
            get
            {
                // With records numbered 12 and 15, the 15 wins. Two records both numbered 15 are
                // separated by the newer InstalledOnUtc. An empty list gives "N/A".
                return this.InstalledCumulativeUpdates
                    .OrderByDescending(x => x.CumulativeUpdateNumber)
                    .ThenByDescending(x => x.InstalledOnUtc)
                    .FirstOrDefault()?.DisplayName ?? "N/A";
            }
        }

        /// <summary>
        /// Gets either the display version of the latest commutative update or N/A if there is not record.
        /// </summary>
        public string LatestDisplayVersion
        {
            get
            {
                var latestCommutativeUpdate = this.InstalledCumulativeUpdates
                    .OrderByDescending(x => x.CumulativeUpdateNumber)
                    .ThenByDescending(x => x.InstalledOnUtc)
                    .FirstOrDefault();

                // If the top-ranked record has a null, empty or whitespace DisplayVersion, the
                // result is "N/A". A version from a lower-ranked record is never used in its
                // place.
                if (!string.IsNullOrWhiteSpace(latestCommutativeUpdate?.DisplayVersion))
                {
                    return latestCommutativeUpdate.DisplayVersion;
                }

                return "N/A";
            }
        }

        /// <summary>
        /// Gets stable element id used by UI copy actions for diagnostics path.
        /// </summary>
        public string DiagnosticsCopyElementId
        {
            get
            {
                // Each character that is not an ASCII letter, digit or underscore becomes an
                // underscore, so "BTS-01.corp" gives "cuDiagnosticsPath_BTS_01_corp". A null or
                // blank name gives "cuDiagnosticsPath_unknown".
                var sanitizedServerName = string.IsNullOrWhiteSpace(this.ServerName)
                    ? "unknown"
                    : Regex.Replace(this.ServerName, @"[^a-zA-Z0-9_]", "_");

                return "cuDiagnosticsPath_" + sanitizedServerName;
            }
        }

        /// <summary>
        /// Gets install timestamp of latest CU record (UTC).
        /// </summary>
        public DateTime? LatestInstalledOnUtc
        {
            get
            {
                // Null when the list is empty. Otherwise this is the timestamp of the same record
                // the display name and version come from.
                return this.InstalledCumulativeUpdates
                    .OrderByDescending(x => x.CumulativeUpdateNumber)
                    .ThenByDescending(x => x.InstalledOnUtc)
                    .FirstOrDefault()?.InstalledOnUtc;
            }
        }

        /// <summary>
        /// Gets ISO-formatted install timestamp for machine-readable UI state.
        /// </summary>
        public string LatestInstalledOnIso
        {
            get
            {
                if (!this.LatestInstalledOnUtc.HasValue)
                {
                    return null;
                }

                // SpecifyKind marks the stored value as UTC without shifting it, so the round-trip
                // "o" format ends in "Z" even when the value arrived unmarked.
                return DateTime.SpecifyKind(this.LatestInstalledOnUtc.Value, DateTimeKind.Utc).ToString("o");
            }
        }

        /// <summary>
        /// Gets human-readable UTC install timestamp.
        /// </summary>
        public string LatestInstalledOnUtcText
        {
            get
            {
                if (!this.LatestInstalledOnUtc.HasValue)
                {
                    return "N/A";
                }

                // Uses the same UTC marking as the ISO form, shown on a 24-hour clock with no
                // offset suffix.
                return DateTime.SpecifyKind(this.LatestInstalledOnUtc.Value, DateTimeKind.Utc).ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Gets status icon CSS for table cell based on CU comparison state.
        /// </summary>
        public string LatestMatchStatusIcon
        {
            get
            {
                // Unavailable is checked first, so an unreachable server shows the dark icon even
                // when IsLatestMatch is true. Otherwise a mismatch shows a warning icon and a
                // match shows a success check.
                if (this.Status == ResourceStatusCode.Unavailable)
                {
                    return "fa-times-hexagon text-dark";
                }

                if (!this.IsLatestMatch)
                {
                    return "fa-triangle-exclamation text-warning";
                }

                return "fa-check-circle text-success";
            }
        }

        /// <summary>
        /// Gets numeric value used by DataTables for sorting CU comparison column.
        /// </summary>
        public int IsLatestMatchValue
        {
            get
            {
                // Matched rows give 1 and others 0, so a descending sort puts matches first.
                return this.IsLatestMatch ? 1 : 0;
            }
        }
    }
}
