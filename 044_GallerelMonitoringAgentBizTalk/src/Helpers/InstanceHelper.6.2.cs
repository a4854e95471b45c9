using System.IO;
using System.Text;
using CsvHelper;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.File;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers;

/// <summary>
/// A helper for <see cref="Instance" /> handling.
/// </summary>
public partial class InstanceHelper : BaseHelper
{
    /// <summary>
    /// Writes a BizTalk overview row to the CSV file.
    /// </summary>
    /// <param name="csv">The CsvWriter instance.</param>
    /// <param name="item">The BizTalkOverviewItem containing data to write.</param>
    private void WriteBizTalkOverviewRow(CsvWriter csv, BizTalkOverviewItem item)
    {
        WriteSanitizedField(csv, item.Name);
        WriteSanitizedField(csv, item.ApplicationName);
        WriteSanitizedField(csv, item.Descr);

        // Audit columns are written only when auditing is enabled, so each row's column count
        // changes with that setting.
        if (_settings.AuditIsEnabled)
        {
            WriteSanitizedField(csv, item.LastOperation);
            WriteSanitizedField(csv, item.LastModifiedBy);
        }

        WriteSanitizedField(csv, item.DateModified);
        WriteSanitizedField(csv, item.DateModifiedUTC);
        _ = csv.NextRecord();
    }

    /// <summary>
    /// Convert Suspended instances to CSV
    /// </summary>
    /// <param name="viewModel">The Suspended instances viewModel.</param>
    /// <param name="delimiter">The separator used in the CSV document.</param>
    /// <returns>A CSV formatted file.</returns>
    internal Transfer ConvertSuspendedInstancesToCSV(SuspendedInstancesPagingListViewModel viewModel, string delimiter)
    {
        var sw = new StringWriter();
        var csvConfiguration = new CsvHelper.Configuration.CsvConfiguration(Cultures.TryCultureOrCurrent(_settings.CultureInfo))
        {
            Delimiter = delimiter
        };

        // Disposing the writer flushes its buffered fields into the StringWriter, so the text must
        // be read only after this block ends.
        using (var csv = new CsvWriter(sw, csvConfiguration, leaveOpen: false))
        {
            WriteCsvHeaderForSuspendedInstances(csv);

            // The header row is always written, so an empty, null or missing list still yields a
            // valid file with one line.
            if (HasValidSuspendedInstancesData(viewModel))
            {
                WriteSuspendedInstancesData(csv, viewModel);
            }
        }

        // The application name goes into the file name exactly as it is, and a null name leaves
        // just the prefix and extension.
        return GetCsvFile(sw.ToString(), "SuspendedInstancesHistory-" + viewModel?.ApplicationName + ".csv");
    }

    /// <summary>
    /// Writes the CSV header for suspended instances export.
    /// </summary>
    private static void WriteCsvHeaderForSuspendedInstances(CsvWriter csv)
    {
        // The header
        WriteSanitizedField(csv, "Is suppressed");
        WriteSanitizedField(csv, "Service class");
        WriteSanitizedField(csv, "Creation time (Local)");
        WriteSanitizedField(csv, "Creation time (UTC)");
        WriteSanitizedField(csv, "Suspended duration");
        WriteSanitizedField(csv, "Service name");
        WriteSanitizedField(csv, "URI");
        WriteSanitizedField(csv, "Error description");
        WriteSanitizedField(csv, "Retry count ");
        WriteSanitizedField(csv, "Comments");
        WriteSanitizedField(csv, "Last managed by");
        WriteSanitizedField(csv, "Instance Id");
        WriteSanitizedField(csv, "Error code");
        _ = csv.NextRecord();
    }

    /// <summary>
    /// Checks if the view model contains valid suspended instances data.
    /// </summary>
    private static bool HasValidSuspendedInstancesData(SuspendedInstancesPagingListViewModel viewModel)
    {
        return viewModel != null && viewModel.SuspendedInstances != null && viewModel.SuspendedInstances.Count > 0;
    }

    /// <summary>
    /// Writes suspended instances data rows to the CSV, respecting the maximum row limit.
    /// </summary>
    private static void WriteSuspendedInstancesData(CsvWriter csv, SuspendedInstancesPagingListViewModel viewModel)
    {
        var stringBuilder = new StringBuilder();
        var rowCount = 0;
        foreach (var item in viewModel.SuspendedInstances)
        {
            // The same StringBuilder is passed to every row, so its text for one instance is
            // whatever the formatter leaves in it for that item.
            var comments = FormatCommentsForSuspendedInstance(item, stringBuilder);
            WriteSuspendedInstanceRow(csv, item, stringBuilder.ToString(), comments);

            // Counting after the write means exactly CsvExportMaxRows rows are written before the
            // loop stops; the check never runs on an empty list because the caller skips it.
            if (++rowCount >= CsvExportMaxRows)
            {
                break;
            }
        }

        // Comparing the full count with the rows written detects a cut-off list, so the export is
        // marked only when instances were left out.
        if (viewModel.SuspendedInstances.Count > rowCount)
        {
            WriteTruncationRow(csv, 13);
        }
    }
}
