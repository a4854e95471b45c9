using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.BizTalk.Operations;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.BizTalk.ApiModels;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Helper class for dealing with suspended instances from BizTalk Management database.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.BizTalk.Helpers.BaseHelper" />
    public partial class InstanceHelper : BaseHelper
    {
        #region Private methods

        private static DateTime GetOldestInstanceTime(IEnumerable<MessageBoxServiceInstance> serviceInstances, InstanceStatus instanceStatus)
        {
            // Resumable suspended instances are aged from when they were suspended; every other
            // status is aged from creation. The sequence must not be empty, or Min throws.
            return instanceStatus != InstanceStatus.SuspendedResumable ? serviceInstances.Min(s => s.CreationTime) : serviceInstances.Min(s => s.SuspendTime);
        }

        /// <summary>
        /// Calculate how long the instance has been active in application server
        /// </summary>
        /// <param name="oldestTime">The oldest time.</param>
        /// <returns>Active timespan</returns>
        private static TimeSpan CalculateActiveTime(DateTime oldestTime)
        {
            // A UTC time is compared with UtcNow, and Local or Unspecified times with Now, so the
            // span is not shifted by the server's UTC offset.
            return oldestTime.Kind == DateTimeKind.Utc ? DateTime.UtcNow - oldestTime : DateTime.Now - oldestTime;
        }

        private void ClearSuspendedInstancesInDatabase(int suspendedInstanceType, HashSet<Guid> foundSuspendedInstances, HashSet<Guid> savedSuspendedInstances)
        {
            if (_settings.UseMonitorAgentDatabase)
            {
                ValidateSuspendedInstancesDataAccess();
            }

            try
            {
                //FIND ALL UNCLOSED INSTANCES THAT SHOULD BE CLOSED
                var tuples = savedSuspendedInstances.Except(foundSuspendedInstances).ToList();

                if (tuples is { Count: > 0 })
                {
                    // One timestamp is taken for the whole batch so every record closed in the
                    // same pass gets the same end time.
                    var now = DateTimeOffset.Now;

                    //CLOSE ALL UNCLOSED INSTANCE THAT SHOULD BE CLOSED
                    foreach (var instanceId in tuples)
                    {
                        _suspendedInstancesDataAccess.EndLogDateTime(instanceId, suspendedInstanceType, now);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure on one record stops the loop, so later records stay open and are
                // retried on the next pass because they remain saved but not found.
                LogError("Exception occurred setting end date for instances in database", e);
            }
        }

        private void SaveSuspendedInstancesToDatabase(List<BizTalkService> services, HashSet<Guid> foundSuspendedInstances, HashSet<Guid> oldSuspendedInstances, IEnumerable<MessageBoxServiceInstance> suspendedInstances)
        {
            if (_suspendedInstancesDataAccess != null && _suspendedInstancesDataAccess.CanConnect)
            {
                try
                {
                    // Insert
                    foreach (var instance in suspendedInstances)
                    {
                        // The ID is added before the insert check, so instances that are already
                        // saved are still marked as found and are not closed by the clearing step.
                        _ = foundSuspendedInstances.Add(instance.ID);

                        // Only instances not yet recorded are inserted, which keeps one open
                        // record per instance across repeated polls.
                        if (!oldSuspendedInstances.Contains(instance.ID))
                        {
                            var (activityIdentity, interchangeId) = ExtractIdentitiesFromMessages(instance.Messages);

                            _suspendedInstancesDataAccess.Insert(new SuspendedInstance(instance, services, interchangeId, activityIdentity), (int)SqlInstanceType.CurrentlySuspendedInstances);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogError("Exception occurred saving instances to the Monitoring database", e);
                }
            }
        }

        /// <summary>
        /// Extracts both ActivityIdentity (message envelope tracking) and InterchangeId (EDI batch) from BizTalk messages.
        /// Both identities are returned when present in message contexts:
        /// - ActivityIdentity: Returns GUID.Empty when not present or not parseable
        /// - InterchangeId: Returns GUID.Empty for non-EDI messages (they lack this property)
        /// </summary>
        private static (Guid activityIdentity, Guid interchangeId) ExtractIdentitiesFromMessages(IEnumerable messages)
        {
            Guid activityIdentity = Guid.Empty;
            Guid interchangeId = Guid.Empty;

            if (messages is null)
            {
                return (activityIdentity, interchangeId);
            }

            // Each entry is cast to BizTalkMessage, so any other element type throws an
            // InvalidCastException.
            foreach (BizTalkMessage message in messages)
            {
                // Get ActivityIdentity
                if (activityIdentity == Guid.Empty)
                {
                    // The first message whose value parses wins; later messages are only read
                    // while this identity is still Guid.Empty.
                    var activityIdentityValue = message.Context.Read("ActivityIdentity", "http://schemas.microsoft.com/BizTalk/2003/messagetracking-properties");
                    if (activityIdentityValue != null)
                    {
                        // On a failed parse TryParse writes Guid.Empty, so the next message is
                        // still tried.
                        _ = Guid.TryParse(activityIdentityValue.ToString(), out activityIdentity);
                    }
                }

                // Get InterchangeId (may not exist for non-EDI messages - that's OK, it stays Guid.Empty)
                if (interchangeId == Guid.Empty)
                {
                    var interchangeIdValue = message.Context.Read("InterchangeID", "http://schemas.microsoft.com/BizTalk/2003/system-properties");
                    if (interchangeIdValue != null)
                    {
                        _ = Guid.TryParse(interchangeIdValue.ToString(), out interchangeId);
                    }
                }

                // Early exit if both are set
                if (activityIdentity != Guid.Empty && interchangeId != Guid.Empty)
                {
                    // Both identities are found, so the remaining messages are not read.
                    break;
                }
            }

            return (activityIdentity, interchangeId);
        }

        #endregion

        #region Internal methods

        internal List<SuspendedInstanceMgmtInfo> GetSuspendedInstanceMgmtInfo(List<Guid> guids)
        {
            ValidateSuspendedInstancesDataAccess();

            // With the database off, or a null or empty list, no query is sent and an empty list
            // is returned. The async call is blocked on so this method can stay synchronous.
            return _settings.UseMonitorAgentDatabase && guids is not null && guids.Any()
                ? _suspendedInstancesDataAccess.SelectSuppressedAsync(guids, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult()
                : [];
        }

        private void ValidateSuspendedInstancesDataAccess()
        {
            if (_settings.UseMonitorAgentDatabase && _suspendedInstancesDataAccess is null)
            {
                _suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
            }

            // Throws when the database is enabled but cannot be reached, so callers stop before
            // writing. The data access messages go to the log, and the exception text points to
            // the diagnostics file.
            if (_settings.UseMonitorAgentDatabase && !_suspendedInstancesDataAccess.CanConnect)
            {
                var message = $"The Monitoring database is not available right now, please try again later";

                LogError($"{message}. Error data: {JsonConvert.SerializeObject(_suspendedInstancesDataAccess.LogGetMessages())}");
                throw new InvalidOperationException($"{message}. Please review the diagnostics file for additional information.");
            }
        }

        internal int UpdateSuppressedByGuids(List<Guid> guids, bool suppress, string applicationName, string userIdentity, string comment)
        {
            ValidateSuspendedInstancesDataAccess();

            var numberOfRowsUpdated = 0;
            if (guids is not null && guids.Any())
            {
                using TransactionScope scope = new(TransactionScopeOption.Required);

                numberOfRowsUpdated = _suspendedInstancesDataAccess.UpdateSuppressed(guids, suppress);

                // A blank or whitespace comment changes suppression only; otherwise the same
                // comment text is added once for each GUID.
                if (!string.IsNullOrWhiteSpace(comment))
                {
                    foreach (var guid in guids)
                    {
                        var c = new Comment
                        {
                            SuspendedInstanceId = guid,
                            Text = comment,
                            CreatedBy = userIdentity,
                        };

                        _suspendedInstancesDataAccess.InsertComment(c);
                    }
                }

                scope.Complete();
            }

            // Returns 0 without touching the database rows when the list is null or empty.
            return numberOfRowsUpdated;
        }

        internal Transfer ConvertSuspendedHistoryByMonthToCSV(SuspendedInstancesByMonthViewModel viewModel, string delimiter)
        {
            StringWriter fileWriter = new();

            CsvConfiguration csvConfiguration = new(Cultures.TryCultureOrCurrent(_settings.CultureInfo)) { Delimiter = delimiter };

            // The writer is disposed before the text is read, so buffered rows are flushed into
            // the StringWriter first.
            using (CsvWriter csv = new(fileWriter, csvConfiguration))
            {
                WriteCsvHeaderForSuspendedHistoryByMonth(csv);

                // The header is always written, so an empty or null view model still gives a
                // header-only file.
                if (HasValidViewModelData(viewModel))
                {
                    WriteSuspendedHistoryByMonthData(csv, viewModel);
                }
            }

            // A null view model gives the file name "SuspendedInstancesHistory-.csv".
            return GetCsvFile(fileWriter.ToString(), $"SuspendedInstancesHistory-{viewModel?.Name}.csv");
        }

        /// <summary>
        /// Writes the CSV header for suspended instances history by month.
        /// </summary>
        /// <param name="csv">CSV writer.</param>
        private static void WriteCsvHeaderForSuspendedHistoryByMonth(CsvWriter csv)
        {
            WriteSanitizedField(csv, "Application name");
            WriteSanitizedField(csv, "Oldest (UTC)");
            WriteSanitizedField(csv, "Oldest (Server time)");
            WriteSanitizedField(csv, "Error code");
            WriteSanitizedField(csv, "Service name");
            WriteSanitizedField(csv, "Count");
            WriteSanitizedField(csv, "Year");
            WriteSanitizedField(csv, "Month");

            csv.NextRecord();
        }

        /// <summary>
        /// Determines whether the view model has valid data for export.
        /// </summary>
        private static bool HasValidViewModelData(SuspendedInstancesByMonthViewModel viewModel)
        {
            return viewModel is not null && viewModel.Dates is not null && viewModel.Dates.Any();
        }

        /// <summary>
        /// Writes suspended history by month data, respecting max rows limit.
        /// </summary>
        /// <param name="csv">CSV writer.</param>
        /// <param name="viewModel">The suspended instances by month view model.</param>
        private static void WriteSuspendedHistoryByMonthData(CsvWriter csv, SuspendedInstancesByMonthViewModel viewModel)
        {
            var written = 0;
            var rowsTruncated = false;
            
            foreach (SuspendedInstancesDateViewModel item in viewModel.Dates)
            {
                if (rowsTruncated) break;
                
                foreach (SuspendedInformationByApplication app in item.Applications)
                {
                    if (rowsTruncated) break;
                    
                    rowsTruncated = WriteApplicationSuspendedInfo(csv, app, item, ref written);
                }
            }
            
            if (rowsTruncated)
            {
                // The truncation row spans 8 columns, matching the 8 header fields.
                WriteTruncationRow(csv, 8);
            }
        }

        /// <summary>
        /// Writes suspended information rows for an application, respecting the max rows limit.
        /// </summary>
        /// <returns>True if max rows limit was reached and export should be truncated.</returns>
        private static bool WriteApplicationSuspendedInfo(CsvWriter csv, dynamic app, dynamic item, ref int written)
        {
            foreach (dynamic subitem in app.SuspendedInformation)
            {
                // Skip rows with empty error code and empty service name
                if (ShouldSkipSuspendedInfo(subitem))
                {
                    continue;
                }

                // The limit counts written rows only; skipped rows do not count. Because the check
                // precedes the write, the export stops at CsvExportMaxRows data rows, and the caller
                // appends one truncation row only when a further row was left out.
                if (written >= CsvExportMaxRows)
                {
                    return true;
                }

                WriteSuspendedInfoRow(csv, app, subitem, item);
                written++;
            }
            
            return false;
        }

        /// <summary>
        /// Determines whether a suspended info item should be skipped (empty error code and empty service name).
        /// </summary>
        private static bool ShouldSkipSuspendedInfo(dynamic info)
        {
            // A row is dropped only when both fields are blank; one filled field is enough to keep
            // it.
            return string.IsNullOrWhiteSpace(info.ErrorCode) && string.IsNullOrWhiteSpace(info.ServiceName);
        }
        #endregion
    }
}
