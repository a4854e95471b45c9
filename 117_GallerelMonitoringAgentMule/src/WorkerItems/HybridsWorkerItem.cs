using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.Mule.Helpers;
using Gallerel.MonitoringAgent.Mule.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;

/* This WorkerItem checks status for one Mule Hybrid at Orchestrator On Premises instance.

	Each HybridsWorkerItem ONLY process ONE source!
	Each HybridsWorkerItem shares result with other items!
 
    One needs to use the ExtendedServiceSettings to share data
    Very Important to understand what Objects to be READONLY!

	HybridsCoordinatorWorkerItem
		Starts WorkerItems that get data from Hybrids
		Ie. For each Hybrid create one worker Item
        Updates individual Hybrid WorkerItems for updated settings

	HybridsWorkerItem
		One Based on Source

	NOTE: Thread Safe, Modify with Caution.
*/

namespace Gallerel.MonitoringAgent.Mule.WorkerItems
{
    /// <summary>
    /// Checks one Mule 4 hybrid source per run and publishes the results onto the shared
    /// Mule4Object, so other items read whatever lists were last assigned here.
    /// </summary>
    public class HybridsWorkerItem : WorkItem
    {
        private Models.Settings.Mule4Object _mule;
        private ILog _log;
        private ExtendedServiceSettings _settings;

        /// <summary>
        /// HybridsWorkerItem constructor.
        /// </summary>
        /// <param name="mule">Current MuleAgent.</param>
        /// <param name="interval">Interval to run WorkItem. Default is once every hour (3600000 ms).</param>
        /// <param name="currentUser">What user are we currently running as.</param>
        internal HybridsWorkerItem(ref Models.Settings.Mule4Object mule, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            // Each instance logs under its own hybrid's logger name.
            _log = LogManager.GetLogger("HybridsWorkerItem(" + mule.Name + ")");

            _mule = mule;
            _settings = (ExtendedServiceSettings)settings;
            WorkItemName = "HybridsWorkerItem(" + mule.Name + ")";
        }

        protected void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
                Log(msg, LogLevel.DEBUG);
        }

        /// <summary>
        /// Data gets collected and processed here, do some work!
        /// </summary>
        protected override void Run()
        {
            // Lets Debug some data on each run
            var instanceId = Guid.NewGuid();
            var watch = new Stopwatch();
            watch.Start();

            // Tell directory service that we are updating
            _mule.Updating = true;

            // Create an new ApplicationId for this Mule
            var applicationId = _mule.ApplicationIdOffset;

            // Temp variable for ServerList
            var internalServerList = new List<Models.ExtendedContracts.InternalResource>();
            var internalServerConfigurationList = new List<Models.ExtendedContracts.InternalResource>();
            var internalApplicationList = new List<Models.ExtendedContracts.InternalApplication>();
            var flowList = new List<Models.ExtendedContracts.InternalResource>();

            // Get Data from the latest Hybrids Instance on All Environments
            foreach (var environment in _mule.Environments.Where(env => env.Enabled))
            {
                //try-catch on environment level. Need to catch exceptions on an upper level - HARD ERRORS LIKE 401
                try
                {
                    // A failure anywhere in this environment is caught below, so entries already
                    // added for this environment stay in the lists next to the Unavailable marker.
                    var helper = new HybridsManagementHelper(instanceId, _mule, environment);

                    // Get data for Applications
                    var hybridApplications = helper.GetApplications();
                    // The null-conditional only guards this log line; a null application list
                    // would still throw in the foreach and fall into the environment catch.
                    LogDebug(string.Format("{0} Found {1}  hybrid applications on Environment: {2}", instanceId, hybridApplications?.Count, environment.Environment));

                    // Iterate ALL applications on this environment!
                    foreach (var application in hybridApplications)
                    {
                        var desiredAppStatus = ResourceStatusCode.Success;
                        string desiredAppLogText = string.Empty;
                        // Starts at Success with empty text, so when the helper leaves them
                        // unchanged the application reports as healthy.
                        MuleResourcesStatus.GetMuleApplicationStatus(application.DesiredStatus, ref desiredAppStatus, ref desiredAppLogText, application.LastReportedStatus);

                        // Add Found Application to List and Generate ApplicationId to be used by Monitoring Service
                        var InternalApplication = internalApplicationList.FirstOrDefault(a => Strings.Compare(a.Name, application.Name, true));
                        // Repeated names share the first ApplicationId, so their resources group
                        // under a single application for the monitoring service.
                        var adjustAppId = applicationId;
                        if (InternalApplication == null)
                        {
                            internalApplicationList.Add(new Models.ExtendedContracts.InternalApplication
                            {
                                MuleApplicationId = application.Id,
                                ApplicationId = applicationId,
                                Name = (application.Name ?? ""),
                                Description = ""
                            });
                        }
                        else
                        {
                            // The name matched case-insensitively, so this resource is attached to
                            // the application already recorded.
                            adjustAppId = InternalApplication.ApplicationId;
                        }

                        var applicationTargetName = "";

                        // Without a target the name keeps an empty segment, e.g. "mule/prod//app",
                        // so the slash count stays stable.
                        if (application.Target != null)
                        {
                            applicationTargetName = application.Target.Name;
                        }

                        //  Application always SUCCESS instance is running. Stopped on server level if stopped by user.
                        internalServerConfigurationList.Add(new Models.ExtendedContracts.InternalResource
                        {
                            ApplicationId = adjustAppId,
                            CategoryId = MuleCategories.Mule_Application,
                            Name = _mule.Name + "/" + environment.Environment + "/" + applicationTargetName + "/" + application.Name,
                            Description = "Application name",
                            LogText = desiredAppLogText,
                            StatusCode = desiredAppStatus
                        });

                        // Make sure we log status error if stopped.
                        {

                            // Get data for Flows
                            var flows = helper.GetFlows(application.Id);
                            // Flows are read for every application, also for a repeated name, which
                            // shares the first one's ApplicationId.
                            foreach (var flow in flows)
                            {
                                var flowStatus = ResourceStatusCode.Success;
                                string flowLogText = string.Empty; ;
                                flowLogText = string.Empty;

                                // A stopped application overrides each flow's own state, so every
                                // flow under it is reported as an error.
                                if (desiredAppStatus == ResourceStatusCode.Error)
                                {
                                    flowStatus = ResourceStatusCode.Error;
                                    flowLogText = "STOPPED";
                                }
                                else
                                if (Strings.Compare(flow.DesiredStatus, "STOPPED", true))
                                {
                                    flowStatus = ResourceStatusCode.Error;
                                    flowLogText = flow.DesiredStatus;
                                }
                                else
                                if (Strings.Compare(flow.DesiredStatus, "UNMANAGED", true))
                                {
                                    flowStatus = ResourceStatusCode.Success;
                                    flowLogText = flow.DesiredStatus;
                                }
                                else
                                if (Strings.Compare(flow.DesiredStatus, "STARTED", true))
                                {
                                    flowStatus = ResourceStatusCode.Success;
                                    flowLogText = "";
                                }

                                // Desired states other than the three matched above keep Success
                                // with empty log text.
                                flowList.Add(new Models.ExtendedContracts.InternalResource
                                {
                                    MuleResourceId = flow.Id,
                                    ApplicationId = adjustAppId,
                                    CategoryId = MuleCategories.Mule_Flow,
                                    Name = _mule.Name + "/" + environment.Environment + "/" + applicationTargetName + "/" + application.Name + "/" + flow.Name,
                                    Description = string.Empty,
                                    LogText = flowLogText,
                                    StatusCode = flowStatus
                                });
                            }
                        }

                        // Update ApplicationId to be used by Monitoring Service
                        applicationId++;
                    }

                    // Get data for Servers
                    var servers = helper.GetServers();
                    // Unlike applications, a null server list is skipped rather than failing the
                    // environment.
                    if (servers != null)
                    {
                        foreach (var server in servers)
                        {
                            var serverStatusText = string.Empty;
                            var serverSatus = ResourceStatusCode.Success;
                            MuleResourcesStatus.GetMuleServerStatus(server.Status, ref serverSatus, ref serverStatusText);

                            internalServerList.Add(new Models.ExtendedContracts.InternalResource
                            {
                                MuleResourceId = server.Id,
                                CategoryId = MuleCategories.Mule_Server,
                                Name = _mule.Name + "/" + environment.Environment + "/" + server.Name,
                                Description = string.Empty,
                                LogText = serverStatusText,
                                StatusCode = serverSatus
                            });
                        }
                    }

                    LogDebug($"{instanceId} Time used to get resources status from mule {watch.Elapsed.TotalMilliseconds} ms");
                    // The stopwatch is never reset, so with several environments the logged time
                    // is cumulative from the start of the run.
                    watch.Stop();

                }
                catch (Exception ex)
                {
                    // Something did not work out?

                    // First, assume that we did not get a connection
                    var server = new Models.ExtendedContracts.InternalResource
                    {
                        ApplicationId = applicationId,
                        CategoryId = MuleCategories.Mule_Server,
                        Name = _mule.Name,
                        Description = "Hybrid Instance",
                        StatusCode = ResourceStatusCode.Success
                    };
                    // This marker uses the offset's current value, which may already have advanced
                    // past applications counted in this environment.
                    _log.Error($"{instanceId} Failed to get status for resources from the mule instance '{_mule.Name}'", ex);
                    server.StatusCode = ResourceStatusCode.Unavailable;
                    server.LogText = $"Could not get all the data from the Mule instance '{_mule.Name}', see more in diagnostics file.";
                    internalServerList.Add(server);

                }
            }

            // If everything is ok - transfer data to MuleObject

            // Copy to the Mule Servers
            _mule.Applications = internalApplicationList;
            // The lists are replaced wholesale rather than cleared, so readers holding the old
            // lists keep a consistent snapshot until this assignment.
            _mule.ResourceApplications = internalServerConfigurationList;
            _mule.Flows = flowList;
            _mule.Servers = internalServerList;

            // We are done updating
            _mule.Updating = false;

            // Only logged in debug mode through the shared flag.
            LogDebug($"Hybrid Updating is: {_mule.Updating}");
        }

        /// <summary>
        /// Updates the current Polling Interval
        /// </summary>
        /// <param name="mule"></param>
        internal void UpdateMule(Models.Settings.Mule4Object mule)
        {
            // Update settings
            LogDebug("Hybrid UpdateMule: " + mule.Name);

            // Replaces the whole object, so the next Run reads environments and offset from the
            // new settings.
            _mule = mule;
            UpdateInterval(TimeHelper.SecondsToMilliseconds(mule.PollingInterval));
        }
    }
}
