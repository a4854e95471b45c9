using Microsoft.Data.SqlClient;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using Gallerel.Libraries.Common.Generic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Provides services to fetch instances from BizTalk Server..
    /// </summary>
    public partial class InstanceHelper : BaseHelper
    {
        private Dictionary<int, List<Resource>> GetInstancesWithBizTalkConnector(
            Dictionary<int, Gallerel.Libraries.Contracts.DataContracts.Application> applications,
            List<BizTalkService> services,
            HashSet<int> orchestrationApplicationIds,
            out bool rightsOK,
            out string logText)
        {
            // The found sets start empty and are filled while instances are evaluated. The saved
            // sets hold the ids stored by earlier runs. Both are compared during cleanup.
            var suspendedSets = LoadSavedSuspendedInstances();
            var instanceResources = new Dictionary<int, List<Resource>>();
            var sw = Stopwatch.StartNew();

            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder { ConnectionString = _settings.ConnectionString };

            // A plain connection is opened first, so an offline MessageBox is reported as
            // unavailable rather than as a rights failure from the operations API.
            if (!TryValidateMessageBoxAvailability(sqlConnectionStringBuilder, out logText))
            {
                rightsOK = false;
                // Returning here skips the cleanup below, so the stored suspended ids stay as they
                // were until a run reaches the database again.
                return instanceResources;
            }

            using (var operations = new BizTalkOperations(sqlConnectionStringBuilder.DataSource, sqlConnectionStringBuilder.InitialCatalog))
            {
                LogDebug($"Start fetching instances time to connect {sw.Elapsed.TotalMilliseconds} ms");

                // A failure here means no instance list is available. Returning keeps the stored
                // ids from being cleared as if every suspended instance had disappeared.
                var instances = GetServiceInstancesWithRightsCheck(operations, out rightsOK, out logText, sw);
                if (!rightsOK)
                {
                    return instanceResources;
                }

                // Process instances by application
                ProcessInstancesByApplication(applications, services, instances, instanceResources,
                    suspendedSets, orchestrationApplicationIds, sw);
            }

            // Cleanup saved suspended instances
            CleanupSuspendedInstances(suspendedSets);

            // The logged time covers the connection check, the fetch, the evaluation and the
            // cleanup.
            LogDebug($"Fetching instances ended {sw.Elapsed.TotalMilliseconds} ms");
            sw.Stop();
            return instanceResources;
        }

        /// <summary>
        /// Opening and disposing a connection is only a reachability check. A SqlException gives
        /// the "offline" message, and any other exception gives a more general one. Both return
        /// false and never throw.
        /// </summary>
        private bool TryValidateMessageBoxAvailability(SqlConnectionStringBuilder builder, out string logText)
        {
            logText = string.Empty;

            try
            {
                using (var connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                }

                return true;
            }
            catch (SqlException ex)
            {
                logText =
                    "Unable to connect to BizTalk MessageBox database '" +
                    builder.InitialCatalog +
                    "' on server '" +
                    builder.DataSource +
                    "'. The database appears offline or unavailable. Please check the diagnostics file for more information";

                LogWarning(logText, ex);
                return false;
            }
            catch (Exception ex)
            {
                logText =
                    "Unable to validate availability for BizTalk MessageBox database '" +
                    builder.InitialCatalog +
                    "' on server '" +
                    builder.DataSource +
                    "'. Please check the diagnostics file for more information";

                LogWarning(logText, ex);
                return false;
            }
        }

        /// <summary>
        /// When no data access is set or it cannot connect, all four sets are empty. Cleanup then
        /// has nothing stored to compare against.
        /// </summary>
        private (HashSet<Guid> foundResumable, HashSet<Guid> foundNotResumable, HashSet<Guid> savedResumable,
             HashSet<Guid> savedNotResumable) LoadSavedSuspendedInstances()
        {
            var foundResumable = new HashSet<Guid>();
            var foundNotResumable = new HashSet<Guid>();

            var savedResumable = new HashSet<Guid>();
            var savedNotResumable = new HashSet<Guid>();

            if (_suspendedInstancesDataAccess != null && _suspendedInstancesDataAccess.CanConnect)
            {
                // Resumable and non-resumable ids are kept apart by status code, so each state is
                // cleaned up against its own list.
                savedResumable = _suspendedInstancesDataAccess
                    .SelectActiveSuspendedInstanceIdsAsync((int)InstanceStatus.Suspended, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
                savedNotResumable = _suspendedInstancesDataAccess
                    .SelectActiveSuspendedInstanceIdsAsync((int)InstanceStatus.SuspendedNotResumable, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
            }

            return (foundResumable, foundNotResumable, savedResumable, savedNotResumable);
        }

        private List<MessageBoxServiceInstance> GetServiceInstancesWithRightsCheck(BizTalkOperations operations, out bool rightsOK, out string logText, Stopwatch sw)
        {
            rightsOK = true;
            logText = string.Empty;

            // This call does not implicitly fetch service instances from the message box database.
            var serviceInstances = operations.GetServiceInstances()?.Cast<MessageBoxServiceInstance>();
            if (serviceInstances == null)
            {
                return new List<MessageBoxServiceInstance>();
            }

            // Make sure we have the proper access rights
            LogDebug($"Make sure we have the proper access rights {sw.Elapsed.TotalMilliseconds} ms");
            // Enumeration happens in ToList, so access-right and connection errors surface here
            // and not at the call above.
            try
            {
                return serviceInstances.ToList();
            }
            catch (Exception ex)
            {
                rightsOK = false;
                // This only picks the message text. Both branches set rightsOK to false and return
                // an empty list.
                logText = IsLikelyMessageBoxAvailabilityIssue(ex)
                    ? "Failed to enumerate service instances because the BizTalk MessageBox database is unavailable. Please check the diagnostics file for more information"
                    : "Failed to get service instances from the BizTalk message box database. Inspect the diagnostics file for additional information";
                LogError(logText, ex);
                return new List<MessageBoxServiceInstance>();
            }
        }

        /// <summary>
        /// A SqlException counts as an availability issue. Otherwise the full ToString, including
        /// inner exceptions, is searched case-insensitively for common connection-failure phrases.
        /// </summary>
        private static bool IsLikelyMessageBoxAvailabilityIssue(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }

            if (ex is SqlException)
            {
                return true;
            }

            var message = ex.ToString();

            return message.IndexOf("could not open a connection to sql server", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("network-related or instance-specific", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("shared memory provider", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void ProcessInstancesByApplication(
            Dictionary<int, Gallerel.Libraries.Contracts.DataContracts.Application> applications,
            List<BizTalkService> services,
            List<MessageBoxServiceInstance> instances,
            Dictionary<int, List<Resource>> instanceResources,
            (HashSet<Guid> foundResumable, HashSet<Guid> foundNotResumable, HashSet<Guid> savedResumable, HashSet<Guid> savedNotResumable) suspendedSets,
            HashSet<int> orchestrationApplicationIds,
            Stopwatch sw)
        {
            try
            {
                var instancesByApplications = instances.GroupBy(t => t.Application);
                LogDebug($"{instancesByApplications.Count()} application groups found");

                // Ids for instances with no application are handed out downward from int.MaxValue,
                // one per empty-key group, so they stay clear of the real application ids.
                var emptyApplicationId = int.MaxValue;

                foreach (var instanceByApplication in instancesByApplications)
                {
                    // A null result means the group's name matches no known application, or its
                    // empty-key slot was already taken. That group is skipped and gets no
                    // resources.
                    Gallerel.Libraries.Contracts.DataContracts.Application application = GetOrCreateApplication(applications, instanceByApplication.Key, ref emptyApplicationId);
                    if (application == null)
                    {
                        LogDebug($"Application with key '{instanceByApplication.Key}' not found.");
                        continue;
                    }

                    ProcessApplicationInstances(services, application, instanceByApplication, instanceResources,
                        suspendedSets, orchestrationApplicationIds);
                }
            }
            catch (Exception exception)
            {
                // One failing application stops the loop for all the applications after it.
                // Resources already added for earlier applications are kept.
                LogError("Exception occurred while looping through instances", exception);
            }
        }

        private Gallerel.Libraries.Contracts.DataContracts.Application GetOrCreateApplication(
            Dictionary<int, Gallerel.Libraries.Contracts.DataContracts.Application> applications,
            string applicationKey,
            ref int emptyAppId)
        {
            // The entry under key int.MaxValue is excluded, so an application created earlier for
            // an empty name is never matched by name.
            var application = applications
                .Where(a => a.Value.Name == applicationKey && a.Key != int.MaxValue)
                .Select(a => a.Value)
                .FirstOrDefault();

            // Only a null or whitespace key gets a placeholder application. A non-empty name that
            // is not found returns null.
            if (application == null && string.IsNullOrWhiteSpace(applicationKey))
            {
                application = CreateEmptyApplication(applications, ref emptyAppId);
            }

            return application;
        }

        private Gallerel.Libraries.Contracts.DataContracts.Application CreateEmptyApplication(
            Dictionary<int, Gallerel.Libraries.Contracts.DataContracts.Application> applications,
            ref int emptyAppId)
        {
            LogDebug("Application key is empty. Creating new application.");
            // The suffix counts up from 1 as the id counts down. For example, int.MaxValue gives
            // #1 and int.MaxValue - 1 gives #2.
            var applicationName = $"Application name not found or does not exist any more #{int.MaxValue - emptyAppId + 1}";

            // If the id is already in the dictionary, for example from an earlier call with the
            // same dictionary, no application is created. The id still moves down, so the next
            // empty group tries a fresh one.
            if (!applications.ContainsKey(emptyAppId))
            {
                var newApplication = new Gallerel.Libraries.Contracts.DataContracts.Application
                {
                    ApplicationId = emptyAppId,
                    Name = applicationName,
                    Description = "Application name not found or does not exist any more."
                };
                // This adds the placeholder to the caller's dictionary, so it is visible after
                // this method returns.
                applications.Add(emptyAppId, newApplication);
                emptyAppId--;
                return newApplication;
            }

            emptyAppId--;
            return null;
        }

        private void ProcessApplicationInstances(
            List<BizTalkService> services,
            Gallerel.Libraries.Contracts.DataContracts.Application application,
            IGrouping<string, MessageBoxServiceInstance> instanceByApplication,
            Dictionary<int, List<Resource>> instanceResources,
            (HashSet<Guid> foundResumable, HashSet<Guid> foundNotResumable, HashSet<Guid> savedResumable, HashSet<Guid> savedNotResumable) suspendedSets,
            HashSet<int> orchestrationApplicationIds)
        {
            var thresholds = GetSuspendedInstancesThresholds(application);
            var applicationServices = GetApplicationServices(services, application.ApplicationId);

            // Metrics are recorded for every matched application, even when all the threshold
            // checks are disabled.
            CreateInstancesMetrics(applicationServices, instanceByApplication);

            var isOrchestrationApplication = orchestrationApplicationIds != null && orchestrationApplicationIds.Contains(application.ApplicationId);
            var applicationResources = CreateInstanceResourcesForApplication(application.ApplicationId, applicationServices, isOrchestrationApplication);

            EvaluateAllInstanceThresholds(services, application,
                instanceByApplication, applicationServices, applicationResources,
                thresholds,
                suspendedSets);

            // Add throws on a duplicate application id. That exception is caught by the loop in
            // ProcessInstancesByApplication.
            instanceResources.Add(application.ApplicationId, applicationResources);
        }

        private (List<SpecificSuspendedInstancesByServiceThreshold> byServices, CountAndTimeSpanThreshold threshold) GetSuspendedInstancesThresholds(
            Gallerel.Libraries.Contracts.DataContracts.Application application)
        {
            var byServices = new List<SpecificSuspendedInstancesByServiceThreshold>();
            CountAndTimeSpanThreshold threshold;

            // Without per-service evaluation, an application-specific entry, matched by name
            // without case, replaces the global suspended threshold.
            if (!_settings.InstancesByService)
            {
                CountAndTimeSpanThreshold extensionSetting = _settings.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold
                    .FirstOrDefault(s => Strings.Compare(s.ApplicationName, application.Name, true));
                threshold = extensionSetting ?? _settings.SuspendedInstancesThreshold;
            }
            else
            {
                var extensionSetting = _settings.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold
                    .FirstOrDefault(s => Strings.Compare(s.ApplicationName, application.Name, true));

                if (extensionSetting != null)
                {
                    // Per Service/Port Setting
                    byServices = extensionSetting.SpecificServicesThreshold;
                }

                // With per-service evaluation, the per-service list comes from the application
                // entry. The application-level threshold falls back to the global one when there
                // is no entry or the entry asks for the global thresholds.
                threshold = extensionSetting == null || extensionSetting.UseGlobalThresholds ? (CountAndTimeSpanThreshold)_settings.SuspendedInstancesThreshold : extensionSetting;
            }

            return (byServices, threshold);
        }

        private void EvaluateAllInstanceThresholds(
            List<BizTalkService> services,
            Gallerel.Libraries.Contracts.DataContracts.Application application,
            IGrouping<string, MessageBoxServiceInstance> instanceByApplication,
            List<BizTalkService> applicationServices,
            List<Resource> applicationResources,
            (List<SpecificSuspendedInstancesByServiceThreshold> byServices, CountAndTimeSpanThreshold threshold) thresholds,
            (HashSet<Guid> foundResumable, HashSet<Guid> foundNotResumable, HashSet<Guid> savedResumable, HashSet<Guid> savedNotResumable) suspendedSets)
        {
            // Suspended instances
            if (_settings.SuspendedInstancesThreshold.Enabled)
            {
                // Both suspended states share the same thresholds but keep separate found and
                // saved id sets.
                EvaluateSuspendedInstances(services, suspendedSets.foundResumable, suspendedSets.savedResumable, instanceByApplication,
                    thresholds.byServices, thresholds.threshold, applicationServices, applicationResources);
                EvaluateSuspendedNotResumableInstances(services, suspendedSets.foundNotResumable, suspendedSets.savedNotResumable, instanceByApplication,
                    thresholds.byServices, thresholds.threshold, applicationServices, applicationResources);
            }

            // Active instances
            if (_settings.ActiveInstancesThreshold.Enabled)
            {
                EvaluateActiveInstances(instanceByApplication, application, applicationServices, applicationResources);
            }

            // Ready to run instances
            if (_settings.ReadyToRunInstancesThreshold.Enabled)
            {
                EvaluateReadyToRunInstances(instanceByApplication, application, applicationServices, applicationResources);
            }

            // Scheduled Instances
            if (_settings.ScheduledInstancesThreshold.Enabled)
            {
                EvaluateScheduledInstances(instanceByApplication, application, applicationServices, applicationResources);
            }

            // Dehydrated instances
            if (_settings.DehydratedInstancesThreshold.Enabled)
            {
                EvaluateDehydratedInstances(instanceByApplication, application, applicationServices, applicationResources);
            }

            // Retrying instances
            if (_settings.RetryingInstancesThreshold.Enabled)
            {
                EvaluateRetryingInstances(instanceByApplication, application, applicationServices, applicationResources);
            }
        }

        private void CleanupSuspendedInstances(
            (HashSet<Guid> foundResumable, HashSet<Guid> foundNotResumable, HashSet<Guid> savedResumable, HashSet<Guid> savedNotResumable) suspendedSets)
        {
            ClearSuspendedInstancesInDatabase((int)InstanceStatus.Suspended, suspendedSets.foundResumable, suspendedSets.savedResumable);
            ClearSuspendedInstancesInDatabase((int)InstanceStatus.SuspendedNotResumable, suspendedSets.foundNotResumable, suspendedSets.savedNotResumable);
        }
    }
}
