/*
 * Evaluates one application's MessageBox service instances against user-defined count and age
 * thresholds and writes the outcome onto monitoring resources. Each category method picks a
 * threshold and filters instances by status. It then checks either one application-wide resource
 * or, when InstancesByService is set, a resource per service. Every path funnels into
 * EvaluateInstances, which drops suppressed instances from the count and then applies the count
 * check followed by the age check, setting StatusCode and LogText on the resource. Suspended
 * not-resumable instances are also passed to SaveSuspendedInstancesToDatabase before any threshold
 * check.
 */
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
        /// <summary>
        /// Handles suspended not-resumable instances. Unlike the other categories, in per-service
        /// mode it looks up a threshold for each service by port name and type, falling back to the
        /// shared suspendedInstancesThreshold.
        /// </summary>
        private void EvaluateSuspendedNotResumableInstances(
           List<BizTalkService> services,
           HashSet<Guid> foundSuspendedInstancesNotResumable,
           HashSet<Guid> savedSuspendedInstancesNotResumable,
           IGrouping<string, MessageBoxServiceInstance> instancesByApplication,
           List<SpecificSuspendedInstancesByServiceThreshold> suspendedInstancesThresholdBySerivces,
           CountAndTimeSpanThreshold suspendedInstancesThreshold,
           List<BizTalkService> applicationServices,
           List<Resource> applicationResources
           )
        {
            // Lazy query, so the status filter is re-run each time the sequence is enumerated
            // further down.
            var suspendedInstancesNotResumable = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.SuspendedNotResumable);
            if (suspendedInstancesNotResumable == null)
            {
                return;
            }

            this.LogDebug($"Not resumable instances found.");

            // Runs before the InstancesByService branch, so saving happens in both modes, with
            // both hash sets handed on unchanged.
            SaveSuspendedInstancesToDatabase(services, foundSuspendedInstancesNotResumable, savedSuspendedInstancesNotResumable, suspendedInstancesNotResumable);

            // Application-wide mode: one resource of the plain not-resumable category gets all
            // not-resumable instances of the application.
            if (this._settings.InstancesByService == false)
            {
                var suspendedInstancesNotResumableResource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.SuspendedInstanceNotResumable);
                EvaluateInstances(suspendedInstancesThreshold, suspendedInstancesNotResumableResource, suspendedInstancesNotResumable, "Suspended", InstanceStatus.SuspendedNotResumable);
                return;
            }

            // Specific Service
            foreach (var service in applicationServices.Where(x => x.Type != 4))
            {
                // First entry whose PortName equals the service name and whose port type matches
                // wins; later duplicates are ignored.
                CountAndTimeSpanThreshold specificSuspendedInstancesThreshold = suspendedInstancesThresholdBySerivces.FirstOrDefault(si => si.PortName == service.Name && this.ComparerPortType(si.PortType, service.Type));

                if (specificSuspendedInstancesThreshold == null)
                {
                    specificSuspendedInstancesThreshold = suspendedInstancesThreshold;
                }

                // Resource must match both the service-specific category and the service-specific
                // name built from the fixed label.
                var suspendedInstancesNotResumableResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.SuspendedInstanceNotResumable) && Strings.Compare(r.Name, service.GetName("Suspended instance(s) (not resumable)")));

                // Only instances whose ServiceTypeID equals this service's Id are counted for it.
                EvaluateInstances(specificSuspendedInstancesThreshold, suspendedInstancesNotResumableResource, suspendedInstancesNotResumable.Where(i => i.ServiceTypeID == service.Id), "Suspended", InstanceStatus.SuspendedNotResumable);
            }            
        }

        /// <summary>
        /// Evaluates active instances using the application-specific threshold when one matches the
        /// application name, otherwise the global ActiveInstancesThreshold. That one threshold is
        /// reused for every service in per-service mode.
        /// </summary>
        private void EvaluateActiveInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Gallerel.Libraries.Contracts.DataContracts.Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            CountAndTimeSpanThreshold activeInstanceThreshold = this._settings.ActiveInstancesThreshold.SpecificActiveInstancesThreshold.FirstOrDefault(s => Strings.Compare(s.ApplicationName, application.Name, true));
            if (activeInstanceThreshold == null)
            {
                activeInstanceThreshold = this._settings.ActiveInstancesThreshold;
            }

            if (this._settings.InstancesByService == false)
            {
                var activeInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.Active);
                IEnumerable<MessageBoxServiceInstance> activeInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.Active);
                EvaluateInstances(activeInstanceThreshold, activeInstancesResource, activeInstances, "Active", InstanceStatus.Active);
                return;
            }

            // Specific Service
            foreach (var service in applicationServices)
            {
                // No matching resource yields null, which EvaluateInstances treats as nothing to
                // report.
                var activeInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Active) && Strings.Compare(r.Name, service.GetName("Active instance(s)")));

                EvaluateInstances(activeInstanceThreshold, activeInstancesResource, instancesByApplication.Where(i => i.ServiceTypeID == service.Id && i.InstanceStatus == InstanceStatus.Active), "Active", InstanceStatus.Active);
            }            
        }


        /// <summary>
        /// Same shape as the active-instance check, but filters on the raw status value 256 and
        /// reports under the Scheduled category and label.
        /// </summary>
        private void EvaluateScheduledInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Gallerel.Libraries.Contracts.DataContracts.Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            CountAndTimeSpanThreshold scheduledInstanceThreshold = this._settings.ScheduledInstancesThreshold.SpecificScheduledInstancesThreshold.FirstOrDefault(s => Strings.Compare(s.ApplicationName, application.Name, true));
            if (scheduledInstanceThreshold == null)
            {
                scheduledInstanceThreshold = this._settings.ScheduledInstancesThreshold;
            }

            if (this._settings.InstancesByService == false)
            {
                var scheduledInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.Scheduled);
                // The same raw value is used here and in the instanceStatus argument so the filter
                // and the age lookup agree.
                IEnumerable<MessageBoxServiceInstance> scheduledInstances = instancesByApplication.Where(i => (int)i.InstanceStatus == 256);
                EvaluateInstances(scheduledInstanceThreshold, scheduledInstancesResource, scheduledInstances, "Scheduled", (InstanceStatus)256);
                return;
            }

            // Specific Service
            foreach (var service in applicationServices)
            {
                var scheduledInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Scheduled) && Strings.Compare(r.Name, service.GetName("Scheduled instance(s)")));

                EvaluateInstances(scheduledInstanceThreshold, scheduledInstancesResource, instancesByApplication.Where(i => i.ServiceTypeID == service.Id && (int)i.InstanceStatus == 256), "Scheduled", (InstanceStatus)256);
            }            
        }

        /// <summary>
        /// Retrying and dehydrated share the Dehydrated status; this method takes the
        /// non-orchestration ones, so each dehydrated instance lands in exactly one of the two
        /// categories.
        /// </summary>
        private void EvaluateRetryingInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Gallerel.Libraries.Contracts.DataContracts.Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            CountAndTimeSpanThreshold retryingInstancesThreshold = this._settings.RetryingInstancesThreshold.SpecificRetryingInstancesThreshold.FirstOrDefault(s => Strings.Compare(s.ApplicationName, application.Name, true));
            if (retryingInstancesThreshold == null)
            {
                retryingInstancesThreshold = this._settings.RetryingInstancesThreshold;
            }

            if (this._settings.InstancesByService == false)
            {
                var retryingInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.Retrying);
                IEnumerable<MessageBoxServiceInstance> retryingInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.Dehydrated && (i.Class != ServiceClass.Orchestration));
                EvaluateInstances(retryingInstancesThreshold, retryingInstancesResource, retryingInstances, "Retrying", InstanceStatus.Dehydrated);
                return;
            }

            // Specific Service
            foreach (var service in applicationServices)
            {
                var retryingInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Retrying) && Strings.Compare(r.Name, service.GetName("Retrying instance(s)")));

                EvaluateInstances(retryingInstancesThreshold, retryingInstancesResource, instancesByApplication.Where(i => i.ServiceTypeID == service.Id && i.InstanceStatus == InstanceStatus.Dehydrated && (i.Class != ServiceClass.Orchestration)), "Retrying", InstanceStatus.Dehydrated);
            }            
        }

        /// <summary>
        /// Counterpart of the retrying check: only dehydrated instances whose Class is
        /// Orchestration are counted here.
        /// </summary>
        private void EvaluateDehydratedInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication, Gallerel.Libraries.Contracts.DataContracts.Application application, List<BizTalkService> applicationServices, List<Resource> applicationResources)
        {
            CountAndTimeSpanThreshold dehydratedInstancesThreshold = this._settings.DehydratedInstancesThreshold.SpecificDehydratedInstancesThreshold.FirstOrDefault(s => Strings.Compare(s.ApplicationName, application.Name, true));
            if (dehydratedInstancesThreshold == null)
            {
                dehydratedInstancesThreshold = this._settings.DehydratedInstancesThreshold;
            }

            if (this._settings.InstancesByService == false)
            {
                var dehydratedInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.Dehydrated);
                IEnumerable<MessageBoxServiceInstance> dehydratedInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.Dehydrated && (i.Class == ServiceClass.Orchestration));
                EvaluateInstances(dehydratedInstancesThreshold, dehydratedInstancesResource, dehydratedInstances, "Dehydrated", InstanceStatus.Dehydrated);
                return;
            }

            // Specific Service
            foreach (var service in applicationServices)
            {
                var dehydratedInstancesResource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.Dehydrated) && Strings.Compare(r.Name, service.GetName("Dehydrated orchestration instance(s)")));

                EvaluateInstances(dehydratedInstancesThreshold, dehydratedInstancesResource, instancesByApplication.Where(i => i.ServiceTypeID == service.Id && i.InstanceStatus == InstanceStatus.Dehydrated && i.Class == ServiceClass.Orchestration), "Dehydrated", InstanceStatus.Dehydrated);
            }
        }

        /// <summary>
        /// Shared evaluation step: skips when no resource is configured or when no countable
        /// instances remain. Otherwise it applies the count rule and then the age rule to the same
        /// resource.
        /// </summary>
        private void EvaluateInstances(CountAndTimeSpanThreshold instancesThreshold, Resource resource, IEnumerable<MessageBoxServiceInstance> serviceInstances, string instance, InstanceStatus instanceStatus)
        {
            if (resource == null)
            {
                return;
            }

            // Suppressed instances are excluded here; when all are suppressed the count is 0 and
            // the resource already carries the suppression warning.
            var count = GetAdjustedInstanceCount(serviceInstances, resource);

            // Returning on 0 leaves the resource as it was, apart from any suppression warning
            // just set.
            if (count == 0)
            {
                return;
            }

            // The instance label only changes this text; thresholds come from instancesThreshold.
            var defaultLogText = $"Too many or too old {instance} instances detected according to the user-defined monitoring thresholds";

            EvaluateInstanceCount(count, instancesThreshold, resource, defaultLogText);

            // Runs after the count check and writes to the same resource fields.
            EvaluateInstanceTimeSpan(serviceInstances, instanceStatus, instancesThreshold, resource, defaultLogText);
        }

        /// <summary>
        /// Starts from the raw number of instances and, only when management records exist for any
        /// of their IDs, replaces it with the non-suppressed count.
        /// </summary>
        private int GetAdjustedInstanceCount(IEnumerable<MessageBoxServiceInstance> serviceInstances, Resource resource)
        {
            var count = serviceInstances.Count();
            var instanceIds = serviceInstances.Select(t => t.ID).ToList();
            var found = GetSuspendedInstanceMgmtInfo(instanceIds);

            if (found.Count > 0)
            {
                count = GetNonSuppressedInstanceCount(serviceInstances, found, resource);
            }

            return count;
        }

        /// <summary>
        /// Removes IDs flagged Suppress from the instance IDs. Example: 5 instances, 2 suppressed
        /// gives 3. Except also collapses duplicate IDs.
        /// </summary>
        private static int GetNonSuppressedInstanceCount(IEnumerable<MessageBoxServiceInstance> serviceInstances, List<SuspendedInstanceMgmtInfo> found, Resource resource)
        {
            var countNonSuppressed = serviceInstances.Select(x => x.ID).Except(found.Where(z => z.Suppress).Select(y => y.SuspendedInstanceId)).ToList().Count;
            // All instances suppressed: marks the resource Warning so suppressed items stay
            // visible even though the caller then stops.
            if (countNonSuppressed == 0)
            {
                resource.StatusCode = ResourceStatusCode.Warning;
                resource.LogText = "One or more suppressed instances exist";
            }

            return countNonSuppressed;
        }

        /// <summary>
        /// Comparisons are strict and error is tested first. Example with warning 10, error 20: 15
        /// and 20 give Warning, 21 gives Error, 10 leaves the resource unchanged.
        /// </summary>
        private static void EvaluateInstanceCount(int count, CountAndTimeSpanThreshold instancesThreshold, Resource resource, string defaultLogText)
        {
            if (count > instancesThreshold.ErrorThreshold)
            {
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = defaultLogText;
                return;
            }
            else if (count > instancesThreshold.WarningThreshold)
            {
                resource.StatusCode = ResourceStatusCode.Warning;
                resource.LogText = defaultLogText;
            }
        }

        /// <summary>
        /// Compares the age of the oldest instance with the configured spans; a span of zero or
        /// less turns that level off.
        /// </summary>
        private static void EvaluateInstanceTimeSpan(IEnumerable<MessageBoxServiceInstance> serviceInstances, InstanceStatus instanceStatus, CountAndTimeSpanThreshold instancesThreshold, Resource resource, string defaultLogText)
        {
            // Both levels off means no age check at all, so the oldest-instance lookup is skipped.
            if (instancesThreshold.ErrorTimeSpan.TotalMilliseconds <= 0 && instancesThreshold.WarningTimeSpan.TotalMilliseconds <= 0)
            {
                return;
            }

            // Age comes from the oldest instance's time for the given status, passed through
            // CalculateActiveTime.
            var oldestInstanceTime = CalculateActiveTime(GetOldestInstanceTime(serviceInstances, instanceStatus));

            // Example: error span 1 hour, oldest age 90 minutes gives Error; at 30 minutes the
            // warning span is tried next.
            if (instancesThreshold.ErrorTimeSpan.TotalMilliseconds > 0 && oldestInstanceTime > instancesThreshold.ErrorTimeSpan)
            {
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = defaultLogText;
                return;
            }

            // Reached when the error span is off or not exceeded; with warning span 0, no warning
            // is raised here.
            if (instancesThreshold.WarningTimeSpan.TotalMilliseconds > 0 && oldestInstanceTime > instancesThreshold.WarningTimeSpan)
            {
                resource.StatusCode = ResourceStatusCode.Warning;
                resource.LogText = defaultLogText;
            }
        }
    }
}
