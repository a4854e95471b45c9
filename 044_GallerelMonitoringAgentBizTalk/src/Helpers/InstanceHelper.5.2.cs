using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.BizTalk.Operations;
using Gallerel.Interfaces.ExceptionHandling;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Data.Dapper;
using Gallerel.Libraries.Helpers;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Gallerel.Common;
using Gallerel.MonitoringAgent.BizTalk.Enum;
using Gallerel.MonitoringAgent.BizTalk.Managers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Options;
using Gallerel.MonitoringAgent.BizTalk.Services;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
  public partial class InstanceHelper : BaseHelper
  {
    private static void WriteSuspendedInfoRow(CsvWriter csv, dynamic app, dynamic info, dynamic item)
    {
      // Shared logic to write a suspended info row.
      WriteSanitizedField(csv, app.Name);
      // Prefers the UTC value and falls back to Oldest when OldestUTC is null, empty or
      // whitespace.
      WriteSanitizedField(csv, !string.IsNullOrWhiteSpace(info.OldestUTC) ? info.OldestUTC : info.Oldest);

      WriteServerTimeField(csv, info.Oldest);

      WriteSanitizedField(csv, info.ErrorCode);
      WriteSanitizedField(csv, info.ServiceName);
      WriteSanitizedField(csv, info.Total);
      WriteSanitizedField(csv, item.Year);
      WriteSanitizedField(csv, item.Month);
      csv.NextRecord();
    }

    /// <summary>
    /// Converts service instance timestamps to local server time.
    /// UTC timestamps are converted to the server's local timezone; other values are written as parsed.
    /// </summary>
    private static void WriteServerTimeField(CsvWriter csv, string oldestTimeString)
    {
      if (DateTime.TryParse(oldestTimeString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var oldest))
      {
        // Only values parsed as UTC, for example those ending in "Z", are shifted. Values with no
        // zone are treated as already server time, and values with an offset come back as Local
        // kind.
        var serverTime = oldest.Kind == DateTimeKind.Utc ? oldest.ToLocalTime() : oldest;
        WriteSanitizedField(csv, serverTime);
      }
      else
      {
        // An empty field keeps the column count aligned when the timestamp cannot be parsed.
        WriteSanitizedField(csv, string.Empty);
      }
    }

    private static void WriteTruncationRow(CsvWriter csv, int columnCount)
    {
      WriteSanitizedField(csv, $"[Truncated] Output limited to {CsvExportMaxRows} rows");
      // Starts at 1 because the marker text fills the first column. Padding the rest keeps the row
      // as wide as the header.
      for (var i = 1; i < columnCount; i++)
        WriteSanitizedField(csv, string.Empty);
      csv.NextRecord();
    }

    internal File.Transfer ConvertBizTalkOverviewToCSV(List<BizTalkOverviewItem> overview, string delimiter)
    {
      var writer = new StringWriter();
      var config = new CsvConfiguration(Cultures.TryCultureOrCurrent(_settings.CultureInfo)) { Delimiter = delimiter };

      using (var csv = new CsvWriter(writer, config))
      {
        WriteCsvHeaderForBizTalkOverview(csv);

        // A null or empty list still produces a file containing only the header row.
        if (HasValidBizTalkOverviewData(overview))
        {
          WriteBizTalkOverviewData(csv, overview);
        }
      }

      var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
      // The writer is read after the using block, so the CsvWriter has been disposed and its
      // buffered output flushed first.
      return GetCsvFile(writer.ToString(), $"BizTalkConfigurationOverview_{timestamp}.csv");
    }

    /// <summary>
    /// Writes the CSV header row for the BizTalk configuration overview export.
    /// </summary>
    /// <param name="csv">The CSV writer instance.</param>
    private void WriteCsvHeaderForBizTalkOverview(CsvWriter csv)
    {
      WriteSanitizedField(csv, "Name");
      WriteSanitizedField(csv, "Application");
      WriteSanitizedField(csv, "Description");

      if (_settings.AuditIsEnabled)
      {
        WriteSanitizedField(csv, "Last operation");
        WriteSanitizedField(csv, "Last modified by");
      }

      WriteSanitizedField(csv, "Last modified");
      WriteSanitizedField(csv, "Last modified (UTC)");
      csv.NextRecord();
    }

    /// <summary>
    /// Validates if the overview list contains valid data.
    /// </summary>
    /// <param name="overview">The overview list to validate.</param>
    /// <returns>True if data is valid; otherwise, false.</returns>
    private static bool HasValidBizTalkOverviewData(List<BizTalkOverviewItem> overview)
    {
      return overview != null && overview.Count > 0;
    }

    /// <summary>
    /// Writes BizTalk overview data rows to the CSV file.
    /// </summary>
    /// <param name="csv">The CSV writer instance.</param>
    /// <param name="overview">The overview data to write.</param>
    private void WriteBizTalkOverviewData(CsvWriter csv, List<BizTalkOverviewItem> overview)
    {
      var rowCount = 0;
      foreach (var item in overview)
      {
        WriteBizTalkOverviewRow(csv, item);

        // The count is checked after the row is written, so at most CsvExportMaxRows data rows are
        // emitted, never one more.
        if (++rowCount >= CsvExportMaxRows)
          break;
      }

      // This is true only when the list holds more than CsvExportMaxRows items, so the marker row
      // appears only when rows were actually left out.
      if (overview.Count > CsvExportMaxRows)
      {
        // Must match the header columns: Name, Application, Description and the two "Last
        // modified" columns give 5, and audit adds "Last operation" and "Last modified by" for 7.
        // Change both places together.
        var columnCount = _settings.AuditIsEnabled ? 7 : 5;
        WriteTruncationRow(csv, columnCount);
      }
    }
  }
}
