/*
 * Rebuilds the source's application and resource lists from scratch on every run. For each enabled
 * environment, a CloudHubsManagementHelper lists the applications, and MuleResourcesStatus maps
 * each application's status to a resource status and log text. Ids are handed out from the
 * source's offset upward. The finished lists replace the Mule4Object's Applications,
 * ResourceApplications, Flows and Servers only at the end, with Updating set for the duration of
 * the run. UpdateMule swaps in the object the coordinator passes and retimes the work item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.Mule.Helpers;
using Gallerel.MonitoringAgent.Mule.Models;
using Gallerel.MonitoringAgent.Mule.Models.ExtendedContracts;
using Gallerel.MonitoringAgent.Mule.Models.Settings;

namespace Gallerel.MonitoringAgent.Mule.WorkerItems
{
    /// <summary>
    /// Reads the CloudHub applications of one Mule 4.x source in each enabled environment and
    /// publishes them onto the shared Mule4Object: an application per domain and a "Mule
    /// Application" resource named "mule/environment/Cloud Hub/domain" rated by its status. An
    /// environment that does not answer becomes an unavailable resource.
    /// </summary>
    public class CloudHubsWorkerItem : WorkItem
    {
        /// <summary>
        /// Not readonly: UpdateMule replaces it, and each Run reads whatever object is here at that
        /// moment.
        /// </summary>
        private Mule4Object _mule;

        internal CloudHubsWorkerItem(ref Mule4Object mule, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            _mule = mule;
            WorkItemName = "CloudHubsWorkerItem(" + mule.Name + ")";
        }

        protected override void Run()
        {
            // One id per run, passed to the helper and put in front of the error log line, so
            // entries of the same run can be matched up.
            var instanceId = Guid.NewGuid();
            _mule.Updating = true;

            // The offset itself is kept for the source-level application added when an environment
            // fails. Domains take offset + 1 upward, e.g. 10014001, then 10014002.
            var applicationId = _mule.ApplicationIdOffset + 1;
            var applications = new List<InternalApplication>();
            var resources = new List<InternalResource>();
            var servers = new List<InternalResource>();

            foreach (var environment in _mule.Environments.Where(env => env.Enabled))
            {
                var prefix = _mule.Name + "/" + environment.Environment + "/Cloud Hub";
                try
                {
                    var helper = new CloudHubsManagementHelper(instanceId, _mule, environment);
                    foreach (var application in helper.GetApplications())
                    {
                        var status = ResourceStatusCode.Success;
                        var logText = string.Empty;
                        MuleResourcesStatus.GetMuleApplicationStatus(application.Status, ref status, ref logText);

                        // Searched across every environment of this run, so a domain deployed
                        // twice shares one application. For example, "orders" in DEV and PROD
                        // gives one id and two resources, ".../DEV/Cloud Hub/orders" and
                        // ".../PROD/Cloud Hub/orders".
                        var known = applications.FirstOrDefault(a => Strings.Compare(a.Name, application.Domain, true));
                        if (known == null)
                        {
                            known = new InternalApplication { ApplicationId = applicationId++, Name = application.Domain ?? "", Description = "" };
                            applications.Add(known);
                        }

                        resources.Add(new InternalResource
                        {
                            ApplicationId = known.ApplicationId,
                            CategoryId = MuleCategories.Mule_Application,
                            Name = prefix + "/" + application.Domain,
                            Description = "Application name",
                            LogText = logText,
                            StatusCode = status
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Resources already added for this environment before the failure stay in the
                    // list. The source-level application is added once, however many environments
                    // fail.
                    if (applications.All(a => a.ApplicationId != _mule.ApplicationIdOffset))
                    {
                        applications.Add(new InternalApplication { ApplicationId = _mule.ApplicationIdOffset, Name = _mule.Name, Description = "" });
                    }

                    LogError($"{instanceId} Failed to get the CloudHub applications of '{_mule.Name}' in '{environment.Environment}'", ex);
                    servers.Add(new InternalResource
                    {
                        ApplicationId = _mule.ApplicationIdOffset,
                        CategoryId = MuleCategories.Mule_CloudHub,
                        Name = prefix,
                        Description = "CloudHub",
                        StatusCode = ResourceStatusCode.Unavailable,
                        LogText = $"Could not get the CloudHub applications of '{_mule.Name}', see more in diagnostics file."
                    });
                }
            }

            // Assigned only after the loop, so readers keep seeing the previous lists until the
            // whole run has finished.
            _mule.Applications = applications;
            _mule.ResourceApplications = resources;
            _mule.Flows = new List<InternalResource>();
            _mule.Servers = servers;
            _mule.Updating = false;
        }

        internal void UpdateMule(Mule4Object mule)
        {
            _mule = mule;
            // Run reads _mule afresh, so the next run uses the new object's environments and
            // ApplicationIdOffset.
            UpdateInterval(TimeHelper.SecondsToMilliseconds(mule.PollingInterval));
        }
    }
}
