/*
 * Keeps the set of RequestWorkerItems in step with the SourceManager on each run. The source
 * manager's deleted, new and updated lists are each handled, and the deleted and new ones are
 * cleared with exactly the items taken from them. Workers are started only for active instances
 * that have none, after the instance's database record has been found or inserted. That record is
 * what ServiceApi's actions need before they answer.
 */
namespace Gallerel.MonitoringAgent.DynamicsCRM.WorkerItems
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Gallerel.Libraries.Common.Time;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;

    using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data;
    using Gallerel.MonitoringAgent.DynamicsCRM.Models;
    using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;

    /// <summary>
    /// Keeps one RequestWorkerItem per configured CRM instance: removals first, then additions,
    /// then updates of the polling interval. A new instance is first looked up (or added) in the
    /// agent's database by its organization address; until that succeeds it has no worker, shows
    /// the error and is tried again on the next run.
    /// </summary>
    public class RequestCoordinatorWorkerItem : WorkItem
    {
        /// <summary>
        /// Lookups go through DynamicsCRMObjectComparer, not object reference equality.
        /// </summary>
        private readonly Dictionary<DynamicsCRMObject, RequestWorkerItem> _requestWorkerItems;
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Not readonly because it is passed by ref to each new RequestWorkerItem.
        /// </summary>
        private SourceManager _sourceManager;
        /// <summary>
        /// Incremented before use, so the first worker gets 1 and each later worker of this
        /// coordinator a higher index.
        /// </summary>
        private long _requesterIndex;

        internal RequestCoordinatorWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            this.WorkItemName = nameof(RequestCoordinatorWorkerItem);

            this._sourceManager = sourceManager;
            this._settings = (ExtendedServiceSettings)settings;
            this._requestWorkerItems = new Dictionary<DynamicsCRMObject, RequestWorkerItem>(new DynamicsCRMObjectComparer());
        }

        protected override void Run()
        {
            try
            {
                // A failure is logged rather than thrown out of Run.
                this.UpdateRequestWorkerItems();
            }
            catch (Exception ex)
            {
                this.LogError("Failure occurred while managing the Dynamics CRM work items", ex);
            }
        }

        private void UpdateRequestWorkerItems()
        {
            var deletedServices = this._sourceManager.GetDeletedServices();
            foreach (var service in deletedServices)
            {
                // A deleted instance is stopped and dropped from the dictionary and the controller
                // only if it ever got a worker; either way it leaves the active list.
                if (this._requestWorkerItems.TryGetValue(service, out var worker))
                {
                    worker.Stop();
                    this._requestWorkerItems.Remove(service);
                    this.workItemController.RemoveWorkItem(worker);
                }

                this._sourceManager.ActiveDynamicsCRMObjects.Remove(service);
            }
            // Only the items handled in the loop are removed from the deleted list.
            this._sourceManager.RemoveFromDeletedServices(deletedServices);

            var newServices = this._sourceManager.GetNewServices();
            // New instances join the active list before workers are started, so the loop below
            // starts them along with any instance whose earlier database lookup failed.
            this._sourceManager.ActiveDynamicsCRMObjects.AddRange(newServices);
            this._sourceManager.RemoveFromNewServices(newServices);

            foreach (var service in this._sourceManager.ActiveDynamicsCRMObjects.Where(s => !this._requestWorkerItems.ContainsKey(s)).ToList())
            {
                this.StartRequestWorkerItem(service);
            }

            // Updates reach only instances with a worker; an instance still without one gets its
            // current values when its worker is created from it.
            foreach (var service in this._sourceManager.GetUpdatedServicesAndReset())
            {
                if (this._requestWorkerItems.TryGetValue(service, out var worker))
                {
                    worker.Update(service);
                }
            }
        }

        private void StartRequestWorkerItem(DynamicsCRMObject service)
        {
            try
            {
                var dataAccess = new DynamicsInstancesDataAccess(this._settings.MonitorAgentConnectionString);
                // Looks the record up by organization address and inserts one when none exists, so
                // each address has a record before its worker starts.
                service.DynamicsInstance = dataAccess.SelectByUri(service.OrganizationUri)
                    ?? dataAccess.Insert(new DbDynamicsInstance { Uri = service.OrganizationUri });
            }
            catch (Exception ex)
            {
                // Without a record the instance gets no worker and stays active, so the next run
                // tries it again.
                service.Error = "Could not read the instance from the Monitor Agent database: " + ex.Message;
                service.IsUpdated = true;
                this.LogError($"Could not read the Dynamics CRM instance '{service.Name}' from the Monitor Agent database", ex);
                return;
            }

            // Copied to a local because a ref argument must be a variable of exactly the
            // parameter's type, and the field is ExtendedServiceSettings.
            IServiceSettings settings = this._settings;
            var self = service;
            // The polling interval is set in seconds and converted to milliseconds for the worker.
            var worker = new RequestWorkerItem(ref self, ref this._sourceManager, TimeHelper.SecondsToMilliseconds(service.PollingInterval), this.CurrentUser, ref settings, ++this._requesterIndex);
            // Added to the dictionary before it starts, so the next run does not start a second
            // worker for the same instance.
            this._requestWorkerItems.Add(service, worker);
            this.workItemController.AddWorkItem(worker, false);
            worker.Start(true);
        }
    }
}
