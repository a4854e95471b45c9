/*
 * Checks one application's BizTalk MessageBox instances against count-and-time thresholds:
 * ready-to-run instances in one method, suspended instances in the other. Each method picks a
 * threshold, filters the application's instances by status, and hands them to EvaluateInstances
 * together with a matching monitoring resource. When _settings.InstancesByService is false, one
 * application-wide resource is evaluated. Otherwise each service in applicationServices is
 * evaluated separately, using only instances whose ServiceTypeID equals the service Id. The
 * suspended path first saves the instances through SaveSuspendedInstancesToDatabase, using the
 * found and saved GUID sets passed in by the caller.
 */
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
        /// <summary>
        /// The threshold comes from the settings list entry whose ApplicationName matches the
        /// application's name through Strings.Compare; the first match wins.
        /// </summary>
        private void EvaluateReadyToRunInstances(IGrouping<string, MessageBoxServiceInstance> instancesByApplication,
            Gallerel.Libraries.Contracts.DataContracts.Application application,
            List<BizTalkService> applicationServices,
            List<Resource> applicationResources)
        {
            // Use the application specific threshold if one exists.
            CountAndTimeSpanThreshold readyToRunInstancesThreshold = _settings.ReadyToRunInstancesThreshold
                .SpecificReadyToRunInstancesThreshold.FirstOrDefault(s => Strings.Compare(s.ApplicationName, application.Name, true));

            // With no application-specific entry, the global ReadyToRunInstancesThreshold object
            // itself serves as the threshold.
            if (readyToRunInstancesThreshold == null)
            {
                readyToRunInstancesThreshold = _settings.ReadyToRunInstancesThreshold;
            }

            // The resource found here may be null if the application has no ReadyToRun resource;
            // it is passed on unchanged.
            if (!_settings.InstancesByService)
            {
                // Global validation.
                // Select global resource
                var resource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.ReadyToRun);

                // Select all Ready to run instances.
                var readyToRunsInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.ReadyToRun);

                EvaluateInstances(readyToRunInstancesThreshold,
                    resource, readyToRunsInstances, "ReadyToRun", InstanceStatus.ReadyToRun);

                // Returning here keeps the same instances from also being evaluated per service
                // below.
                return;
            }

            // Valdiation by Service/Port type and name.
            foreach (BizTalkService service in applicationServices)
            {
                // Select existing Ready to run resource
                var resource = applicationResources.FirstOrDefault(r => r.CategoryId == service.GetCategory(BizTalkCategories.ReadyToRun) &&
                    Strings.Compare(r.Name, service.GetName("Ready to run instance(s)")));

                // Ready-to-run instances whose ServiceTypeID matches no service in
                // applicationServices are not evaluated in this mode.
                var readyToRunInstancesByService = instancesByApplication.Where(i => i.ServiceTypeID == service.Id &&
                    i.InstanceStatus == InstanceStatus.ReadyToRun);

                // Raise alert if instances was found
                EvaluateInstances(readyToRunInstancesThreshold,
                    resource, readyToRunInstancesByService, "ReadyToRun", InstanceStatus.ReadyToRun);
            }
        }

        /// <summary>
        /// The services list and both GUID sets only feed the database save; alerting uses
        /// applicationServices and applicationResources. suspendedInstancesThreshold is the
        /// fallback when no service-specific entry matches.
        /// </summary>
        private void EvaluateSuspendedInstances(List<BizTalkService> services, HashSet<Guid> foundSuspendedInstances, HashSet<Guid> savedSuspendedInstances,
            IGrouping<string, MessageBoxServiceInstance> instancesByApplication,
            List<SpecificSuspendedInstancesByServiceThreshold> suspendedInstancesThresholdBySerivces,
            CountAndTimeSpanThreshold suspendedInstancesThreshold,
            List<BizTalkService> applicationServices,
            List<Resource> applicationResources)
        {
            // Select all suspended instances.
            var resumableInstances = instancesByApplication.Where(i => i.InstanceStatus == InstanceStatus.Suspended);

            // Where returns a sequence, possibly empty, so saving and evaluation also run when the
            // application has no suspended instances.
            if (resumableInstances != null)
            {
                // Saving happens before the mode check, so both the global and the per-service
                // paths persist the suspended instances.
                LogDebug("Resumable instances found");

                // Save suspended instances in database
                SaveSuspendedInstancesToDatabase(services, foundSuspendedInstances, savedSuspendedInstances, resumableInstances);

                if (!_settings.InstancesByService)
                {
                    // Global validation.
                    // Select global resource
                    var resource = applicationResources.FirstOrDefault(r => r.CategoryId == BizTalkCategories.SuspendedInstanceResumable);

                    EvaluateInstances(suspendedInstancesThreshold,
                        resource, resumableInstances, "Suspended",
                        InstanceStatus.Suspended);

                    // Returning skips the per-service loop, so each suspended instance is
                    // evaluated once, against the global resource.
                    return;
                }

                // Validation by Service/Port type and name.
                foreach (BizTalkService service in applicationServices)
                {
                    // Use the service specific threshold if one exists.
                    CountAndTimeSpanThreshold suspendedInstancesThresholdBySerivce = suspendedInstancesThresholdBySerivces
                        .FirstOrDefault(si => si.PortName == service.Name &&
                            ComparerPortType(si.PortType, service.Type));

                    // A service-specific entry must match the service name exactly with ==, and
                    // its port type must pass ComparerPortType; otherwise the application-wide
                    // threshold applies.
                    if (suspendedInstancesThresholdBySerivce == null)
                    {
                        suspendedInstancesThresholdBySerivce = suspendedInstancesThreshold;
                    }

                    // Select global resource
                    var categoryId = service.GetCategory(BizTalkCategories.SuspendedInstanceResumable);
                    // The resource is looked up by both the category and the name derived from the
                    // service, so a resource with the right category but another name is not used,
                    // and resource stays null.
                    var resourceName = service.GetName("Suspended instance(s) (resumable)");
                    var resource = applicationResources.FirstOrDefault(r => r.CategoryId == categoryId && Strings.Compare(r.Name, resourceName));

                    // Raise alert if instances was found
                    var resumableInstancesByService = resumableInstances.Where(i => i.ServiceTypeID == service.Id);

                    // resumableInstances is a deferred query, so it is enumerated again for every
                    // service in the loop.
                    EvaluateInstances(suspendedInstancesThresholdBySerivce,
                        resource, resumableInstancesByService, "Suspended",
                        InstanceStatus.Suspended);
                }
            }
        }
    }
}
