/*
 * Writes CSV rows for suspended-instance statistics and for a configuration overview, passing
 * every cell through WriteSanitizedField. ConvertBizTalkOverviewToCSV runs a writer over a
 * StringWriter. It writes a header whose width depends on _settings.AuditIsEnabled, then the data
 * rows, and wraps the text in a timestamped file through GetCsvFile. Data output stops at
 * CsvExportMaxRows and a marker row, padded to the header's width, is added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Models.Generic.File;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Helper class for handling instances and service data CSV exports
    /// </summary>
    public partial class InstanceHelper : BaseHelper
    {
        private static void WriteSuspendedInfoRow(CsvWriter csv, dynamic app, dynamic info, dynamic item) {
            WriteSanitizedField(csv, app.Name);

            // OldestUTC is used when it has non-whitespace content, otherwise Oldest; either way
            // one cell is written, so the column count stays fixed.
            if (!string.IsNullOrWhiteSpace(info.OldestUTC)) {
                WriteSanitizedField(csv, info.OldestUTC);
            }
            else {
                WriteSanitizedField(csv, info.Oldest);
            }

            // The local-time column is always derived from Oldest, never from OldestUTC.
            WriteServerTimeField(csv, info.Oldest);
            WriteSanitizedField(csv, info.ErrorCode);
            WriteSanitizedField(csv, info.ServiceName);
            WriteSanitizedField(csv, info.Total);
            WriteSanitizedField(csv, item.Year);
            WriteSanitizedField(csv, item.Month);
            csv.EndRecord();
        }

        private static void WriteServerTimeField(CsvWriter csv, string oldestTimeString) {
            // With RoundtripKind, a string ending in Z parses with Utc kind and is shifted to
            // local time; values of any other kind are written as parsed.
            if (DateTime.TryParse(oldestTimeString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dtOffset)) {
                var time = dtOffset.Kind == DateTimeKind.Utc ? dtOffset.ToLocalTime() : dtOffset;
                WriteSanitizedField(csv, time);
            }
            else {
                // Null or unparsable input yields an empty cell, keeping the row aligned with the
                // header.
                WriteSanitizedField(csv, string.Empty);
            }
        }

        /// <summary>
        /// Writes a truncation marker row to indicate CSV export was limited
        /// </summary>
        private static void WriteTruncationRow(CsvWriter csv, int columnCount) {
            // The message fills the first column, so the loop below starts at 1; with columnCount
            // 7 this gives the message plus six empty cells.
            WriteSanitizedField(csv, $"[Truncated] Output limited to {CsvExportMaxRows} rows");
            // Add empty fields for remaining columns
            for (int i = 1; i < columnCount; i++) {
                WriteSanitizedField(csv, string.Empty);
            }
            csv.EndRecord();
        }

        /// <summary>
        /// Converts BizTalk configuration overview data to CSV format
        /// </summary>
        /// <param name="overview">BizTalk overview items to export</param>
        /// <param name="delimiter">CSV delimiter character</param>
        /// <returns>CSV file content and metadata</returns>
        internal Transfer ConvertBizTalkOverviewToCSV(List<Gallerel.MonitoringAgent.BizTalk.Models.BizTalkOverviewItem> overview, string delimiter) {
            var output = new StringWriter();
            // Note: We don't dispose this StringWriter explicitly because the CsvWriter will close/dispose it

            using (var csv = CreateCsvWriter(output, delimiter)) {
                WriteCsvHeaderForBizTalkOverview(csv);

                // A null or empty list produces a file with only the header row.
                if (HasValidBizTalkOverviewData(overview)) {
                    WriteBizTalkOverviewData(csv, overview);
                }
            }

            var now = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // The file name uses local time to the second.
            return GetCsvFile(output.ToString(), "BizTalkConfigurationOverview_" + now + ".csv");
        }

        private void WriteCsvHeaderForBizTalkOverview(CsvWriter csv) {
            WriteSanitizedField(csv, "Name");
            WriteSanitizedField(csv, "Application");
            WriteSanitizedField(csv, "Description");
            // The audit columns sit in the middle of the header, so data rows must write their
            // fields in this same order.
            if (_settings.AuditIsEnabled) {
                WriteSanitizedField(csv, "Last operation");
                WriteSanitizedField(csv, "Last modified by");
            }

            WriteSanitizedField(csv, "Last modified");
            WriteSanitizedField(csv, "Last modified (UTC)");
            csv.EndRecord();
        }

        private static bool HasValidBizTalkOverviewData(List<BizTalk.Models.BizTalkOverviewItem> overview) {
            return overview != null && overview.Count > 0;
        }

        private void WriteBizTalkOverviewData(CsvWriter csv, List<BizTalk.Models.BizTalkOverviewItem> overview) {
            int rowCount = 0;

            foreach (var item in overview) {
                WriteBizTalkOverviewRow(csv, item);

                // Check CSV row limit to prevent memory exhaustion
                if (++rowCount >= CsvExportMaxRows && rowCount < overview.Count) {
                    // Add truncation marker as final row
                    var toalColumnsCountInCsv = _settings.AuditIsEnabled ? 7 : 5;
                    // The count of 7 or 5 matches the header width with or without the two audit
                    // columns, and must change if header columns change.
                    WriteTruncationRow(csv, toalColumnsCountInCsv);
                    break;
                }
            }
        }
    }
}
