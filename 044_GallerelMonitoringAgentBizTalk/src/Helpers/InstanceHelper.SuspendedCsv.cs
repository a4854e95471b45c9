/*
 * Turns suspended-instance lists and overview items into CSV text, one sanitized field at a time.
 * ConvertSuspendedInstancesToCSV writes the header row, then the instance rows if any exist, then
 * passes the finished text and a file name built from the application name to GetCsvFile.
 * WriteSuspendedInstancesData stops after CsvExportMaxRows rows and then appends a notice row.
 * Each row ends with EndRecord, so fields written later start a new line.
 */
using System.IO;
using System.Text;
using CsvHelper;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
        private void WriteBizTalkOverviewRow(CsvWriter csv,
            BizTalkOverviewItem item)
        {
            WriteSanitizedField(csv, item.Name);
            WriteSanitizedField(csv, item.ApplicationName);
            WriteSanitizedField(csv, item.Descr);

            // Audit columns appear only when auditing is enabled, so a row has seven fields with
            // it and five without.
            if (_settings.AuditIsEnabled)
            {
                WriteSanitizedField(csv, item.LastOperation);
                WriteSanitizedField(csv, item.LastModifiedBy);
            }

            WriteSanitizedField(csv,
                item.DateModified);
            WriteSanitizedField(csv,
                item.DateModifiedUTC);

            csv.EndRecord();
        }

        internal Transfer ConvertSuspendedInstancesToCSV(
            SuspendedInstancesPagingListViewModel viewModel,
            string delimiter)
        {
            var stringWriter = new StringWriter();
            // The using block disposes the CsvWriter, which flushes its buffer, before
            // stringWriter.ToString() is read below; reading inside the block could miss buffered
            // rows.
            using (var csv = CreateCsvWriter(stringWriter, delimiter))
            {
                WriteCsvHeaderForSuspendedInstances(csv);

                // A null view model or a null or empty list gives a file with the header row only.
                if (HasValidSuspendedInstancesData(viewModel))
                {
                    WriteSuspendedInstancesData(csv, viewModel);
                }
            }

            return GetCsvFile(
                stringWriter.ToString(),
                "SuspendedInstancesHistory-" + viewModel?.ApplicationName + ".csv");
        }

        private static void WriteCsvHeaderForSuspendedInstances(
            CsvWriter csv)
        {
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
            csv.EndRecord();
        }

        private static bool HasValidSuspendedInstancesData(
            SuspendedInstancesPagingListViewModel viewModel)
        {
            return viewModel?.SuspendedInstances != null &&
                   viewModel.SuspendedInstances.Count > 0;
        }

        private static void WriteSuspendedInstancesData(
            CsvWriter csv,
            SuspendedInstancesPagingListViewModel viewModel)
        {
            // One StringBuilder is reused for every row instead of allocating one per instance.
            var commentBuilder = new StringBuilder();
            string commentString;
            int rowCount = 0;

            foreach (var item in viewModel.SuspendedInstances)
            {
                commentString = FormatCommentsForSuspendedInstance(item, commentBuilder);
                WriteSuspendedInstanceRow(csv, item, commentBuilder.ToString(), commentString);

                // The count is incremented before the comparison, so it includes the row just
                // written; with CsvExportMaxRows of 3, the loop breaks right after the third row.
                if (++rowCount >= CsvExportMaxRows)
                    break;
            }

            // Add truncation notice if rows were left out
            if (viewModel.SuspendedInstances.Count > CsvExportMaxRows)
            {
                // Runs after the loop, so the notice is always the last row.
                WriteTruncationRow(csv, 13);
            }
        }
    }
}
