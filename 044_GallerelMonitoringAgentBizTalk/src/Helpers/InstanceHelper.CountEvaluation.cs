/*
 * Evaluates queued BizTalk service instances against per-application count and age thresholds,
 * sets a Resource's status to Warning or Error, and keeps the monitoring database in step with
 * suspended instances. Evaluation runs from EvaluateDehydratedInstances to EvaluateInstances,
 * which subtracts instances an operator has muted before the count check and the age check. Save
 * must run before ClearSuspendedInstancesInDatabase: Save grows the found-ID set, and Clear
 * end-dates every saved ID missing from it. The data access object in
 * _suspendedInstancesDataAccess is created lazily by ValidateSuspendedInstancesDataAccess and
 * shared by every database call here, including the mute update and the monthly CSV export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvHelper;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    ///     Class InstanceHelper.
    /// </summary>
	public partial class InstanceHelper : BaseHelper
    {
        private void EvaluateDehydratedInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            // An application-specific entry wins. If no entry matches the application name, the
            // general DehydratedInstancesThreshold object itself supplies the count and time span
            // limits.
            var dehydratedThreshold = _settings.DehydratedInstancesThreshold.SpecificDehydratedInstancesThreshold.FirstOrDefault(s => s.ApplicationName.Compare(application.Name, true)) ?? _settings.DehydratedInstancesThreshold;

            if (!_settings.InstancesByService)
            {
                // If no resource has the Dehydrated category, this is null and EvaluateInstances
                // returns without touching anything.
                var currentApplication = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.Dehydrated);

                // Only orchestrations count, so dehydrated messaging instances are ignored. The
                // query is lazy and is filtered again each time it is enumerated downstream
                // (Count, Select and Min).
                var dehydratedInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.Dehydrated && i.Class == ServiceClass.Orchestration);

                EvaluateInstances(dehydratedThreshold, currentApplication, dehydratedInstances, "Dehydrated orchestration", InstanceStatus.Dehydrated);
            }
            else
            {
                foreach (var service in applicationServices)
                {
                    // A service is evaluated only when a resource matches both its category and
                    // its name. Services without a matching resource are skipped.
                    var resource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Dehydrated) && r.Name.Compare(service.GetName("Dehydrated orchestration instance(s)")));

                    // Filtering by ServiceTypeID gives each service only its own instances.
                    var dehydratedInstances = instancesByApplication.Where(i => i.ServiceTypeID == service.Id && i.InstanceStatus == InstanceStatus.Dehydrated && i.Class == ServiceClass.Orchestration);

                    EvaluateInstances(dehydratedThreshold, resource, dehydratedInstances, "Dehydrated orchestration", InstanceStatus.Dehydrated);
                }
            }
        }

        /// <summary>
        /// Order matters: the age check runs after the count check and overwrites the status
        /// whenever it fires. For example, if the count gives Error and the age exceeds only
        /// WarningTimeSpan, the resource ends as Warning.
        /// </summary>
        private void EvaluateInstances(CountAndTimeSpanThreshold instancesThreshold, Resource resource, IEnumerable<MessageBoxServiceInstance> serviceInstances, string instance, InstanceStatus instanceStatus)
        {
            if (resource is null)
                return;

            var suspendedInstanceCount = GetAdjustedInstanceCount(serviceInstances, resource);

            // Zero covers both an empty sequence and one where every instance is muted. Returning
            // here also keeps the DateTime Min calls in GetOldestInstanceTime away from an empty
            // sequence, where Min throws InvalidOperationException.
            if (suspendedInstanceCount == 0)
            {
                return;
            }

            // The instance text is spliced in, for example "Too many or too old Dehydrated
            // orchestration instances detected according to ...".
            var defaultLogText = "Too many or too old " + instance + " instances detected according to the user-defined monitoring thresholds";

            EvaluateInstanceCount(suspendedInstanceCount, instancesThreshold, resource, defaultLogText);

            EvaluateInstanceTimeSpan(serviceInstances, instanceStatus, instancesThreshold, resource, defaultLogText);
        }

        /// <summary>
        /// Starts from the raw count and recounts only when the database returns management rows.
        /// The lookup validates the data access, so an enabled but unreachable database throws here
        /// and the exception propagates out of the evaluation.
        /// </summary>
        private int GetAdjustedInstanceCount(IEnumerable<MessageBoxServiceInstance> serviceInstances, Resource resource)
        {
            var suspendedInstanceCount = serviceInstances.Count();

            var instances = serviceInstances.Select(t => t.ID).ToList();

            //Get flags from Monitoring database
            var found = GetSuspendedInstanceMgmtInfo(instances);

            // An empty result means no flags are known, which includes the case where the database
            // is disabled, so the raw count stands.
            if (found.Count > 0)
            {
                suspendedInstanceCount = GetNonSuppressedInstanceCount(serviceInstances, found, resource);
            }

            return suspendedInstanceCount;
        }

        private static int GetNonSuppressedInstanceCount(IEnumerable<MessageBoxServiceInstance> serviceInstances, List<SuspendedInstanceMgmtInfo> found, Resource resource)
        {
            // Except is set-based and yields distinct IDs. Example: instances A, B and C with rows
            // A (Suppress true) and B (Suppress false) leave {B, C}, so the count is 2.
            var notSuppressedInstances = serviceInstances
                .Select(x => x.ID)
                .Except(found
                    .Where(z => z.Suppress)
                    .Select(y => y.SuspendedInstanceId)).ToList();

            var newSuspendedInstanceCount = notSuppressedInstances.Count;

            // When every instance is muted, the resource still shows Warning with a suppression
            // note. The caller then returns on zero, so this status is final.
            if (newSuspendedInstanceCount == 0)
            {
                resource.StatusCode = ResourceStatusCode.Warning;
                resource.LogText = $"One or more suppressed instances exist";
            }

            return newSuspendedInstanceCount;
        }

        /// <summary>
        /// Both comparisons are strict. With ErrorThreshold 10 and WarningThreshold 5, a count of
        /// 11 gives Error, 10 gives Warning and 5 changes nothing. A count below the warning level
        /// never lowers an existing status.
        /// </summary>
        private static void EvaluateInstanceCount(int count, CountAndTimeSpanThreshold instancesThreshold, Resource resource, string defaultLogText)
        {
            //Number of instances
            if (count > instancesThreshold.ErrorThreshold)
            {
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = defaultLogText;
            }
            else if (count > instancesThreshold.WarningThreshold)
            {
                resource.StatusCode = ResourceStatusCode.Warning;
                    resource.LogText = defaultLogText;
                }
        }

        private static void EvaluateInstanceTimeSpan(IEnumerable<MessageBoxServiceInstance> serviceInstances, InstanceStatus instanceStatus, CountAndTimeSpanThreshold instancesThreshold, Resource resource, string defaultLogText)
        {
            // A span of zero or less disables that check. When both are disabled, the oldest
            // instance is not looked up at all.
            if (instancesThreshold.ErrorTimeSpan.TotalMilliseconds <= 0 && instancesThreshold.WarningTimeSpan.TotalMilliseconds <= 0)
            {
                return;
            }

            //Evaluate active time
            var oldestTime = GetOldestInstanceTime(serviceInstances, instanceStatus);

            var activeTime = CalculateActiveTime(oldestTime);

            if (instancesThreshold.ErrorTimeSpan.TotalMilliseconds > 0 && activeTime > instancesThreshold.ErrorTimeSpan)
            {
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = defaultLogText;
            }
            else if (instancesThreshold.WarningTimeSpan.TotalMilliseconds > 0 && activeTime > instancesThreshold.WarningTimeSpan)
            {
                resource.StatusCode = ResourceStatusCode.Warning;
                resource.LogText = defaultLogText;
            }
        }

        /// <summary>
        /// Suspended instances are aged from their suspend time and all other statuses from their
        /// creation time. The sequence must be non-empty.
        /// </summary>
        private static DateTime GetOldestInstanceTime(IEnumerable<MessageBoxServiceInstance> serviceInstances, InstanceStatus instanceStatus)
        {
            return instanceStatus != InstanceStatus.Suspended
                ? serviceInstances.Min(s => s.CreationTime)
                : serviceInstances.Min(s => s.SuspendTime);
        }

        /// <summary>
        /// The current time is read on the same clock as the stored value. Local and Unspecified
        /// kinds are both compared with DateTime.Now, which avoids an offset-sized error from
        /// mixing UTC and local time.
        /// </summary>
        private static TimeSpan CalculateActiveTime(DateTime oldestTime)
        {
            return oldestTime.Kind == DateTimeKind.Utc
                ? DateTime.UtcNow - oldestTime
                : DateTime.Now - oldestTime;
        }

        /// <summary>
        /// Example: saved {A, B, C} and found {B} end-date A and C. The validation sits outside the
        /// try, so an unreachable-database InvalidOperationException reaches the caller instead of
        /// being logged.
        /// </summary>
        private void ClearSuspendedInstancesInDatabase(int suspendedInstanceType, HashSet<Guid> foundSuspendedInstances, HashSet<Guid> savedSuspendedInstances)
        {
            if (_settings.UseMonitorAgentDatabase)
            {
                ValidateSuspendedInstancesDataAccess();
            }

            //Set end date for instances that are not suspended anymore
            try
            {
                var instancesToClear = savedSuspendedInstances.Except(foundSuspendedInstances).ToList();

                if (instancesToClear is not null && instancesToClear.Count > 0)
                {
                    // One timestamp is shared by every row ended in this pass.
                    var endDate = DateTimeOffset.Now;

                    foreach (var guid in instancesToClear)
                    {
                        _suspendedInstancesDataAccess.EndLogDateTime(guid, suspendedInstanceType, endDate);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(@"Exception occurred setting end date for instances in database", ex);
            }
        }

        /// <summary>
        /// Saves new suspended instances to the database.
        /// Identity (ActivityIdentity/InterchangeID) lookups are skipped
        /// for instances that already exist in the <paramref name="oldSuspendedInstances"/> cache.
        /// </summary>
        /// <param name="services">Services list.</param>
        /// <param name="foundSuspendedInstances">The set to grow with all instance IDs found in this cycle.</param>
        /// <param name="oldSuspendedInstances">IDs already persisted to the database from previous cycles.</param>
        /// <param name="suspendedInstances">Current suspended instances from BizTalk.</param>
        private void SaveSuspendedInstancesToDatabase(List<BizTalkService> services, HashSet<Guid> foundSuspendedInstances, HashSet<Guid> oldSuspendedInstances, IEnumerable<MessageBoxServiceInstance> suspendedInstances)
        {
            // Nothing is saved and foundSuspendedInstances is not grown unless the data access
            // object exists and can connect.
            if (_suspendedInstancesDataAccess != null && _suspendedInstancesDataAccess.CanConnect)
            {
                try
                {
                    // Every current ID is added first, so an exception part-way through leaves
                    // the earlier instances inserted and the later ones not inserted.
                    foundSuspendedInstances.UnionWith(suspendedInstances.Select(i => i.ID));

                    foreach (var instance in suspendedInstances)
                    {
                        // Every current instance is added, new or already saved, because Clear
                        // treats this set as the full list of still-suspended IDs.
                        foundSuspendedInstances.Add(instance.ID);

                        // Only read the identities when this instance is new (not yet in DB).
                        if (!oldSuspendedInstances.Contains(instance.ID))
                        {
                            (var activityID, var interchangeID) = ExtractIdentitiesFromMessages(instance.Messages);

                            _suspendedInstancesDataAccess.Insert(new SuspendedInstance(instance, services, interchangeID, activityID), 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogError(@"Exception occurred saving instances to the Monitoring database", ex);
                }
            }
        }

        /// <summary>
        /// Scans the messages until both IDs are found. Each property is read only while its ID is
        /// still empty, and any ID that is absent or unparsable stays Guid.Empty. Example: if
        /// message one has only ActivityIdentity and message two has InterchangeID, each ID comes
        /// from a different message and the loop stops after the second.
        /// </summary>
        private static (Guid activityID, Guid interchangeID) ExtractIdentitiesFromMessages(IEnumerable messages)
        {
            var activityID = Guid.Empty;
            var interchangeID = Guid.Empty;

            if (messages is null)
            {
                return (activityID, interchangeID);
            }

            // The foreach casts each element, so an element that is not a BizTalkMessage throws
            // InvalidCastException.
            foreach (BizTalkMessage message in messages)
            {
                if (activityID == Guid.Empty)
                {
                    var value = message.Context.Read("ActivityIdentity", "http://schemas.microsoft.com/BizTalk/2003/messagetracking-properties");

                    if (value != null)
                    {
                        // On failure TryParse leaves Guid.Empty, so the next message is tried.
                        Guid.TryParse(value.ToString(), out activityID);
                    }
                }

                if (interchangeID == Guid.Empty)
                {
                    var value = message.Context.Read("InterchangeID", "http://schemas.microsoft.com/BizTalk/2003/system-properties");

                    if (value != null)
                    {
                        Guid.TryParse(value.ToString(), out interchangeID);
                    }
                }
                if (activityID != Guid.Empty && interchangeID != Guid.Empty)
                    break;
            }

            return (activityID, interchangeID);
        }

        /// <summary>
        /// Throws when the database is enabled but unreachable. Returns an empty list when the
        /// database is disabled or the list is null or empty.
        /// </summary>
        internal List<SuspendedInstanceMgmtInfo> GetSuspendedInstanceMgmtInfo(List<Guid> guids)
        {
            ValidateSuspendedInstancesDataAccess();

            if (_settings.UseMonitorAgentDatabase && guids != null && guids.Any())
                return _suspendedInstancesDataAccess.SelectSuppressedAsync(guids, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();

            return new List<SuspendedInstanceMgmtInfo>();
        }

        /// <summary>
        /// The shared data access object is created once but its connection is checked on every
        /// call. When the database is disabled, this method does nothing.
        /// </summary>
        private void ValidateSuspendedInstancesDataAccess()
        {
            //Create SuspendedInstances data access if it doesn't exist
            if (_settings.UseMonitorAgentDatabase && _suspendedInstancesDataAccess is null)
            {
                _suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
            }

            if (_settings.UseMonitorAgentDatabase && !_suspendedInstancesDataAccess.CanConnect)
            {
                var instructions = "The Monitoring database is not available right now, please try again later";

                LogError(instructions + ". Error data: " + JsonConvert.SerializeObject(_suspendedInstancesDataAccess.LogGetMessages()), null);

                throw new InvalidOperationException(instructions + ". Please review the diagnostics file for additional information.");
            }
        }

        /// <summary>
        /// Sets the suppressed value of instances identified by <paramref name="guids"/> to <paramref name="suppress"/>
        /// and optionally adds a comment attached to all affected instances.
        /// </summary>
        /// <remarks>
        /// The UPDATE and INSERT operations are wrapped in a <see cref="System.Transactions.TransactionScope"/> so the database
        /// update and the comment are committed atomically. If <paramref name="comment"/> is null, empty, or
        /// whitespace, no comment row is inserted and only the suppressed flag is updated.
        /// </remarks>
        internal int UpdateSuppressedByGuids(List<Guid> guids, bool suppress, string applicationName, string userIdentity, string comment)
        {
            ValidateSuspendedInstancesDataAccess();

            var updatedRows = 0;

            if (guids != null && guids.Any())
            {
                // The using declaration disposes the scope at the end of this block. Disposal
                // without Complete rolls back both the update and the comment inserts.
                using var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required);

                // The return value counts only rows changed by the UPDATE, not the comment
                // inserts.
                updatedRows = _suspendedInstancesDataAccess.UpdateSuppressed(guids, suppress);

                if (!string.IsNullOrWhiteSpace(comment))
                {
                    // One comment row is written per GUID, all with the same text.
                    foreach (var guid in guids)
                    {
                        var newComment = new Comment
                        {
                            SuspendedInstanceId = guid,
                            Text = comment,
                            CreatedBy = userIdentity
                        };

                        _suspendedInstancesDataAccess.InsertComment(newComment);
                    }
                }

                // Complete must come last. An exception in any insert skips it, so the update is
                // rolled back too.
                scope.Complete();
            }

            return updatedRows;
        }

        /// <summary>
        /// A header is always written, so a null or empty view model yields a header-only file. A
        /// null model also produces the name "SuspendedInstancesHistory-.csv".
        /// </summary>
        internal Transfer ConvertSuspendedHistoryByMonthToCSV(SuspendedInstancesByMonthViewModel viewModel, string delimiter = ";")
        {
            var result = new StringWriter();

            // The CsvWriter is disposed before result.ToString() runs, so its buffered output is
            // flushed into the StringWriter first.
            using (var csv = CreateCsvWriter(result, delimiter))
            {
                WriteCsvHeaderForSuspendedHistoryByMonth(csv);

                if (HasValidViewModelData(viewModel))
                {
                    WriteSuspendedHistoryByMonthData(csv, viewModel);
                }
            }

            return GetCsvFile(result.ToString(), "SuspendedInstancesHistory-" + viewModel?.Name + ".csv");
        }

        private static void WriteCsvHeaderForSuspendedHistoryByMonth(CsvWriter csv)
        {
            // Eight header columns, which must match the width passed to WriteTruncationRow.
            WriteSanitizedField(csv, "Application name");
            WriteSanitizedField(csv, "Oldest (UTC)");
            WriteSanitizedField(csv, "Oldest (Server time)");
            WriteSanitizedField(csv, "Error code");
            WriteSanitizedField(csv, "Service name");
            WriteSanitizedField(csv, "Count");
            WriteSanitizedField(csv, "Year");
            WriteSanitizedField(csv, "Month");
            csv.EndRecord();
        }

        private static bool HasValidViewModelData(SuspendedInstancesByMonthViewModel viewModel)
        {
            // Only the date list is checked; the Applications on each date are not.
            return viewModel != null && viewModel.Dates != null && viewModel.Dates.Count > 0;
        }

        private static void WriteSuspendedHistoryByMonthData(CsvWriter csv, SuspendedInstancesByMonthViewModel viewModel)
        {
            // The written count spans all dates and applications, so the row cap applies to the
            // whole export rather than per application.
            int written = 0;
            var limitReached = false;

            foreach (var item in viewModel.Dates)
            {
                // The break at both loop levels stops the outer loops once an inner call reports
                // that the cap was hit.
                if (limitReached) break;

                foreach (var app in item.Applications)
                {
                    if (limitReached) break;

                    limitReached = WriteApplicationSuspendedInfo(csv, app, item, ref written);
                }
            }

            if (limitReached)
            {
                // The 8 matches the header's column count.
                WriteTruncationRow(csv, 8);
            }
        }

        /// <summary>
        /// Members of the dynamic arguments are resolved at runtime, so a missing
        /// SuspendedInformation throws RuntimeBinderException. Skipped entries are not counted.
        /// With a cap of 3, the call returns true right after the third written row.
        /// </summary>
        private static bool WriteApplicationSuspendedInfo(CsvWriter csv, dynamic app, dynamic item, ref int written)
        {
            foreach (dynamic suspendedInfo in app.SuspendedInformation)
            {
                if (ShouldSkipSuspendedInfo(suspendedInfo))
                {
                    continue;
                }

                if (written >= CsvExportMaxRows)
                {
                    return true;
                }

                WriteSuspendedInfoRow(csv, app, suspendedInfo, item);
                written++;
            }

            return false;
        }

    }
}
