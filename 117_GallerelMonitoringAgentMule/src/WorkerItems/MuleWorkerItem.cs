using log4net;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.Mule.Helpers;
using Gallerel.MonitoringAgent.Mule.Models;
using Gallerel.MonitoringAgent.Mule.Models.ExtendedContracts;
using System;
using System.Diagnostics;

/* This WorkerItem checks status for one Mule Enterprise instance.

	Each MuleWorkerItem ONLY process ONE source!
	Each MuleWorkerItem shares result with other items!
 
    One needs to use the ExtendedServiceSettings to share data
    Very Important to understand what Objects to be READONLY!

	MuleCoordinatorWorkerItem
		Starts WorkerItems that get data from Mules
		Ie. For each Mule create one worker Item
        Updates individual Mule WorkerItems for updated settings

	MuleWorkerItem
		One Based on Source

	NOTE: Thread Safe, Modify with Caution.
*/

namespace Gallerel.MonitoringAgent.Mule.WorkerItems
{
    /// <summary>
    /// Checks one Mule Enterprise instance and publishes servers, applications, endpoints, flows
    /// and connectors onto the shared MuleObject.
    /// </summary>
    public class MuleWorkerItem : WorkItem
    {
        private readonly ILog _log;
        private MuleObject _mule;

        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// MuleWorkerItem constructor.
        /// </summary>
        /// <param name="mule">Current MuleAgent.</param>
        /// <param name="interval">Interval to run WorkItem. Default is once every hour (3600000 ms).</param>
        /// <param name="currentUser">What user are we currently running as.</param>
        /// <param name="settings">The ServiceSettings serving ALL Workitems.</param>
        internal MuleWorkerItem(ref MuleObject mule, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            // Per-instance logger: every MuleWorkerItem logs under its own Mule name.
            _log = LogManager.GetLogger("MuleWorkerItem(" + mule.Name + ")");

            _mule = mule;
            _settings = (ExtendedServiceSettings)settings;

            WorkItemName = "MuleWorkerItem(" + mule.Name + ")";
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

            // Clear older settings.
            _mule.Servers = new System.Collections.Generic.List<InternalResource>();
            // The lists are replaced at the start of a run, so readers may see partial lists while
            // Updating is true.
            _mule.ResourceApplications = new System.Collections.Generic.List<InternalResource>();
            _mule.Applications = new System.Collections.Generic.List<InternalApplication>();
            _mule.EndPoints = new System.Collections.Generic.List<InternalResource>();
            _mule.Connectors = new System.Collections.Generic.List<InternalResource>();
            _mule.Flows = new System.Collections.Generic.List<InternalResource>();

            // Start Creating Server Data
            //  If everything goes ok, continue,
            //  Are we unable to connect - inform Directory Service (Server)

            // Add an 'Alive' Mule Server
            //  This will ne synonymous with "The service is running".
            //  It there are no other errors create an Information event and set Mule Server to "Success"
            var internalResource = new InternalResource
            {
                ApplicationId = applicationId,
                CategoryId = MuleCategories.Server,
                Name = _mule.Name,
                Description = "Mule Instance",
                StatusCode = ResourceStatusCode.Success
            };

            // The server itself takes the offset Id; applications start at offset + 1, e.g. 14000
            // for the server and 14001 upward.
            _mule.Applications.Add(new Models.ExtendedContracts.InternalApplication
            {
                ApplicationId = applicationId,
                Name = _mule.Name,
                Description = ""
            });

            // Update ApplicationId to be used by other resources.
            //  Applications, EndPoints and Connectors may get the same ApplicationId as parent
            applicationId++;

            try
            {
                var helper = new MuleManagementHelper(instanceId, _mule);

                // Added before any call that can fail, so the catch only changes its status and
                // the server entry is always present.
                _mule.Servers.Add(internalResource);

                // Get data for Applications
                var applications = helper.GetApplications();
                // A null application list throws here and marks the server Unavailable.
                _log.Debug(string.Format("{0} Found {1} applications", instanceId, applications.Count));

                // Iterate ALL applications on this server!
                foreach (var application in applications)
                {
                    var status = ResourceStatusCode.Success;
                    var statusText = string.Empty;
                    if (application.Stopped)
                    {
                        status = ResourceStatusCode.Error;
                        statusText = "Stopped";
                    }

                    // Add Application to List and Generate ApplicationId to be used by Monitoring Service
                    _mule.Applications.Add(new Models.ExtendedContracts.InternalApplication
                    {
                        ApplicationId = applicationId,
                        Name = _mule.Name + "/" + application.Name,
                        Description = ""
                    });

                    // Add Resource to the List
                    _mule.ResourceApplications.Add(new InternalResource
                    {
                        ApplicationId = applicationId,
                        CategoryId = MuleCategories.Application,
                        Name = application.Name ?? "",
                        Description = "Application name",
                        LogText = statusText,
                        StatusCode = status
                    });

                    // Get data for EndPoints
                    var endPoints = helper.GetEndPoints(application.Name);
                    foreach (var endPoint in endPoints)
                    {
                        // Status carries over from the previous item, so every branch must set it
                        // explicitly.
                        statusText = string.Empty;
                        if (!endPoint.Connected)
                        {
                            status = ResourceStatusCode.Error;
                            statusText = "Disconnected";
                        }
                        else
                        {
                            status = ResourceStatusCode.Success;
                        }

                        _mule.EndPoints.Add(new InternalResource
                        {
                            ApplicationId = applicationId,
                            CategoryId = MuleCategories.EndPoint,
                            Name = endPoint.Name,
                            Description = string.Empty,
                            LogText = statusText,
                            StatusCode = status
                        });
                    }

                    // Get data for Flows
                    var flows = helper.GetFlows(application.Name);
                    foreach (var flow in flows)
                    {
                        // Flows report no state of their own and are always Success.
                        statusText = string.Empty;
                        status = ResourceStatusCode.Success;
                        _mule.Flows.Add(new InternalResource
                        {
                            ApplicationId = applicationId,
                            CategoryId = MuleCategories.Flow,
                            Name = flow.Name,
                            Description = "",
                            LogText = statusText,
                            StatusCode = status
                        });
                    }

                    // Get data for Connectors
                    var connectors = helper.GetConnectors(application.Name);
                    foreach (var connector in connectors)
                    {
                        statusText = string.Empty;
                        if (!connector.Started)
                        {
                            status = ResourceStatusCode.Error;
                            statusText = "Stopped";
                        }
                        else
                        {
                            status = ResourceStatusCode.Success;
                        }

                        _mule.Connectors.Add(new InternalResource
                        {
                            ApplicationId = applicationId,
                            CategoryId = MuleCategories.Connector,
                            Name = connector.Name,
                            Description = "Connector name",
                            LogText = statusText,
                            StatusCode = status
                        });
                    }

                    //  ApplicationId to be used by Monitoring Service.
                    //  Do not update if we have no applications
                    applicationId++;
                }

                if (_settings.EnableDebugOutput)
                {
                    _log.Debug(instanceId + " Time used to get resources status from mule " + watch.Elapsed.TotalMilliseconds +
                               " ms");
                }

                watch.Stop();

            }
            catch (Exception ex)
            {
                _log.Error(instanceId + " Failed to get status for resources from mule '" + _mule.Name + "'", ex);
                // Resources gathered before the failure remain in the lists alongside the
                // Unavailable server.
                internalResource.StatusCode = ResourceStatusCode.Unavailable;
                internalResource.LogText =
                    "Could not get all the data from Mule '" + _mule.Name + "', please review the diagnostics.";
            }

            // done updating
            _mule.Updating = false;
        }

        /// <summary>
        /// Updates the current Polling Interval
        /// </summary>
        /// <param name="mule"></param>
        internal void UpdateMule(MuleObject mule)
        {
            // Replacing the object means the next Run writes onto the new MuleObject, not the one
            // readers held before.
            _mule = mule;
            UpdateInterval(TimeHelper.SecondsToMilliseconds(mule.PollingInterval));
        }
    }
}
