/*
 * Checks one application's message store instances against configured limits, with one method for
 * each instance state: ready to run, suspended resumable, suspended not resumable, active,
 * scheduled and retrying. Each method filters the application's instance group by state, picks a
 * threshold and a resource, and hands the filtered sequence to EvaluateInstances. When
 * _settings.InstancesByService is off, each method makes one call for the whole application and
 * finds the resource by category alone. When it is on, each method makes one call per service,
 * matching instances by ServiceTypeID and resources by category and name. The two suspended
 * methods also pass every instance in their state to SaveSuspendedInstancesToDatabase before any
 * limit is checked.
 */
using Microsoft.Data.SqlClient;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Agents.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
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

        /// <summary>
        /// Evaluates ReadyToRun instances, either for the whole application or for each service in
        /// applicationServices.
        /// </summary>
        private void EvaluateReadyToRunInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            // Uses the first application-specific entry whose ApplicationName matches, and
            // otherwise the global ReadyToRun threshold. The chosen threshold is reused unchanged
            // for every service in per-service mode.
            var applicationReadyToRunInstancesThreshold = _settings.ReadyToRunInstancesThreshold.SpecificReadyToRunInstancesThreshold.FirstOrDefault(s => s.ApplicationName.Compare(application.Name, true)) ?? _settings.ReadyToRunInstancesThreshold;

            if (!_settings.InstancesByService)
            {

                // In application mode the resource is found by category alone. If no resource has
                // that category, FirstOrDefault yields null and that null is passed on to
                // EvaluateInstances.
                var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == (int)BizTalkCategories.ReadyToRun);
                // Where is deferred, so this filter runs only when EvaluateInstances enumerates
                // the sequence.
                var serviceInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.ReadyToRun);

                this.EvaluateInstances(applicationReadyToRunInstancesThreshold, serviceResource, serviceInstances, "Ready to run", InstanceStatus.ReadyToRun);

                return;
            }
            else
            {
                foreach (var service in applicationServices)
                {
                    // The resource must match both the category derived from the service and the
                    // name GetName builds from the label. The label passed here must therefore
                    // match the stored resource names.
                    var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == (service.GetCategory(BizTalkCategories.ReadyToRun)) && r.Name.Compare(service.GetName("Ready to run instance(s)")));
                    // Only instances whose ServiceTypeID equals this service's Id are counted. An
                    // instance that matches no service in applicationServices is never evaluated
                    // in this mode.
                    var serviceInstances = instancesByApplication.Where(i => i.ServiceTypeID == service.Id && i.InstanceStatus == InstanceStatus.ReadyToRun);

                    this.EvaluateInstances(applicationReadyToRunInstancesThreshold, serviceResource, serviceInstances, "Ready to run", InstanceStatus.ReadyToRun);
                }
            }
        }

        /// <summary>
        /// Records and evaluates resumable suspended instances. The two Guid sets belong to the
        /// caller, and this method only hands them on.
        /// </summary>
        private void EvaluateSuspendedInstances(
            List<BizTalkService> services,
            HashSet<Guid> foundSuspendedInstances,
            HashSet<Guid> savedSuspendedInstances,
            IGrouping<string, MessageBoxServiceInstance> instancesByApplication,
            List<SpecificSuspendedInstancesByServiceThreshold> suspendedInstancesThresholdBySerivces,
            CountAndTimeSpanThreshold suspendedInstancesThreshold,
            List<BizTalkService> applicationServices,
            List<Resource> applicationResources)
        {
            var suspendedInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.Suspended);
            if (suspendedInstances != null)
            {
                this.LogDebug("Resumable instances found");

                // Saving happens before and independently of the limit checks, and it always
                // covers all of the application's suspended instances, whatever the mode.
                this.SaveSuspendedInstancesToDatabase(services, foundSuspendedInstances, savedSuspendedInstances, suspendedInstances);

                if (!_settings.InstancesByService)
                {
                    var resource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.SuspendedInstanceResumable);

                    this.EvaluateInstances(suspendedInstancesThreshold, resource, suspendedInstances, "Suspended", InstanceStatus.Suspended);
                }
                else
                {
                    foreach (var service in applicationServices)
                    {
                        // Per-service limits are matched by exact PortName and by ComparerPortType
                        // on the port type. If nothing matches, the method falls back to the
                        // suspendedInstancesThreshold argument rather than a per-application
                        // lookup.
                        var serviceSuspendedInstancesThreshold = suspendedInstancesThresholdBySerivces.FirstOrDefault(si => si.PortName == service.Name && ComparerPortType(si.PortType, service.Type)) ?? suspendedInstancesThreshold;

                        var categoryId = service.GetCategory(BizTalkCategories.SuspendedInstanceResumable);
                        var resourceName = service.GetName("Suspended instance(s) (resumable)");
                        var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == categoryId && r.Name.Compare(resourceName));

                        // This filters the already-filtered suspended sequence, so each service
                        // sees only its own suspended instances. For example, with three services
                        // there are three EvaluateInstances calls, each over a subset.
                        var serviceInstances = suspendedInstances.Where(i => i.ServiceTypeID == service.Id);

                        this.EvaluateInstances(serviceSuspendedInstancesThreshold, serviceResource, serviceInstances, "Suspended", InstanceStatus.Suspended);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as EvaluateSuspendedInstances, but for SuspendedNotResumable
        /// instances and their own pair of Guid sets.
        /// </summary>
        private void EvaluateSuspendedNotResumableInstances(
            List<BizTalkService> services,
            HashSet<Guid> foundSuspendedInstancesNotResumable,
            HashSet<Guid> savedSuspendedInstancesNotResumable,
            IGrouping<string, MessageBoxServiceInstance> instancesByApplication,
            List<SpecificSuspendedInstancesByServiceThreshold> suspendedInstancesThresholdBySerivces,
            CountAndTimeSpanThreshold suspendedInstancesThreshold,
            List<BizTalkService> applicationServices,
            List<Resource> applicationResources)
        {
            var suspendedInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.SuspendedNotResumable);
            if (suspendedInstances != null)
            {
                this.LogDebug("Not resumable instances found.");

                // The save covers every not-resumable instance, including those belonging to
                // services that the per-service loop below skips.
                this.SaveSuspendedInstancesToDatabase(services, foundSuspendedInstancesNotResumable, savedSuspendedInstancesNotResumable, suspendedInstances);

                if (!_settings.InstancesByService)
                {
                    var resource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.SuspendedInstanceNotResumable);

                    this.EvaluateInstances(suspendedInstancesThreshold, resource, suspendedInstances, "Suspended", InstanceStatus.SuspendedNotResumable);
                }
                else
                {
                    // Services whose Type is 4 get no not-resumable evaluation in per-service
                    // mode. In application mode, their instances are still counted in the single
                    // call.
                    foreach (var service in applicationServices
                        .Where(x => x.Type != 4))
                    {
                        var serviceSuspendedNotResumableInstancesThreshold = suspendedInstancesThresholdBySerivces.FirstOrDefault(si => si.PortName == service.Name && ComparerPortType(si.PortType, service.Type)) ?? suspendedInstancesThreshold;

                        var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.SuspendedInstanceNotResumable) && r.Name.Compare(service.GetName("Suspended instance(s) (not resumable)")));
                        var serviceInstances = suspendedInstances.Where(i => i.ServiceTypeID == service.Id);

                        this.EvaluateInstances(serviceSuspendedNotResumableInstancesThreshold, serviceResource, serviceInstances, "Suspended", InstanceStatus.SuspendedNotResumable);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates Active instances, with the threshold chosen per application in the same way as
        /// for ReadyToRun.
        /// </summary>
        private void EvaluateActiveInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            // Falls back to the global Active threshold when no entry's ApplicationName matches.
            var applicationActiveInstancesThreshold = _settings.ActiveInstancesThreshold.SpecificActiveInstancesThreshold.FirstOrDefault(s => s.ApplicationName.Compare(application.Name, true)) ?? _settings.ActiveInstancesThreshold;

            if (!_settings.InstancesByService)
            {
                var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == (int)BizTalkCategories.Active);
                var serviceInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.Active);

                this.EvaluateInstances(applicationActiveInstancesThreshold, serviceResource, serviceInstances, "Active", InstanceStatus.Active);

            }
            else
            {
                // Every service shares the application-level threshold, because no per-service
                // lookup is made for active instances.
                foreach (var service in applicationServices)
                {
                    var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Active) && r.Name.Compare(service.GetName("Active instance(s)")));

                    var serviceInstances = instancesByApplication.Where(i => i.ServiceTypeID == service.Id && i.InstanceStatus == InstanceStatus.Active);

                    this.EvaluateInstances(applicationActiveInstancesThreshold, serviceResource, serviceInstances, "Active", InstanceStatus.Active);
                }
            }
        }

        /// <summary>
        /// Evaluates scheduled instances, which are selected by the raw status value 256.
        /// </summary>
        private void EvaluateScheduledInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            var applicationScheduledInstancesThreshold = _settings.ScheduledInstancesThreshold.SpecificScheduledInstancesThreshold.FirstOrDefault(s => s.ApplicationName.Compare(application.Name, true)) ?? _settings.ScheduledInstancesThreshold;

            if (!_settings.InstancesByService)
            {

                var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == (int)BizTalkCategories.Scheduled);
                // The filter and the status passed to EvaluateInstances use the same raw value, so
                // the counted instances and the reported status always agree.
                var serviceInstances = instancesByApplication.Where(i => (int)i.InstanceStatus == 256);

                this.EvaluateInstances(applicationScheduledInstancesThreshold, serviceResource, serviceInstances, "Scheduled", (InstanceStatus)256);
                return;
            }
            else
            {
                foreach (var service in applicationServices)
                {
                    var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Scheduled) && r.Name.Compare(service.GetName("Scheduled instance(s)")));
                    // Combines the service match with the same raw status value used in
                    // application mode.
                    var serviceInstances = instancesByApplication.Where(i => i.ServiceTypeID == service.Id && (int)i.InstanceStatus == 256);

                    this.EvaluateInstances(applicationScheduledInstancesThreshold, serviceResource, serviceInstances, "Scheduled", (InstanceStatus)256);
                }
            }
        }

        /// <summary>
        /// Evaluates retrying instances, which are the Dehydrated instances whose class is not
        /// Orchestration.
        /// </summary>
        private void EvaluateRetryingInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            var applicationRetryingInstancesThreshold = _settings.RetryingInstancesThreshold.SpecificRetryingInstancesThreshold.FirstOrDefault(s => s.ApplicationName.Compare(application.Name, true)) ?? _settings.RetryingInstancesThreshold;

            if (!_settings.InstancesByService)
            {
                var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == (int)BizTalkCategories.Retrying);
                // Dehydrated orchestration instances are excluded, so only non-orchestration
                // Dehydrated instances count as retrying here.
                var serviceInstances = instancesByApplication.Where(i => i.InstanceStatus == (InstanceStatus.Dehydrated) && i.Class != ServiceClass.Orchestration);

                this.EvaluateInstances(applicationRetryingInstancesThreshold, serviceResource, serviceInstances, "Retrying", InstanceStatus.Dehydrated);

            }
            else
            {
                foreach (var service in applicationServices)
                {
                    var serviceResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Retrying) && r.Name.Compare(service.GetName("Retrying instance(s)")));

                    // Applies the same Dehydrated and non-orchestration rule as application mode,
                    // narrowed to the service's ServiceTypeID.
                    var serviceInstances = instancesByApplication.Where(i => i.ServiceTypeID == service.Id && i.InstanceStatus == (InstanceStatus.Dehydrated) && i.Class != ServiceClass.Orchestration);

                    this.EvaluateInstances(applicationRetryingInstancesThreshold, serviceResource, serviceInstances, "Retrying", InstanceStatus.Dehydrated);
                }
            }
        }
    }
}
