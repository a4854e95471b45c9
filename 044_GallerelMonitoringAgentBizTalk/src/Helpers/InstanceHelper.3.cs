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
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Agents.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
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
