/*
 * Periodically hands the current subscription list to the WorkflowsPartialManager obtained from
 * the shared SourceManager. The constructor registers CreatePeasant as that manager's factory,
 * which builds one RequestWorkerItem per subscription setting and adds it to this item's
 * controller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Agent.AzureLogicApps.Managers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.WorkerItems
{
    public class CoordinatorWorkerItem : WorkItem
    {

        /// <summary>
        /// Created empty in the constructor; nothing in this class adds to it.
        /// </summary>
        public Dictionary<SubscriptionSettings, RequestWorkerItem> _workerItems;
        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        private readonly WorkflowsPartialManager _partialManager;
        /// <summary>
        /// Post-incremented in CreatePeasant, so requesters get indexes 1, 2, 3 in creation order.
        /// </summary>
        long _requesterIndex = 1;

        internal CoordinatorWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = "CoordinatorWorkerItem";
            this._sourceManager = sourceManager;
            this._settings = (ExtendedServiceSettings)settings;

            _workerItems = new Dictionary<SubscriptionSettings, RequestWorkerItem>();


            _partialManager = this._sourceManager.GetPartialManager<WorkflowsPartialManager>();

            // Init must run before the first Run, since Reload works on the manager set up here
            // with this callback.
            _partialManager.Init(_settings.Subscriptions,
                      new PartialManagerBase<ExtendedServiceSettings, SubscriptionSettings>
                          .CreatePeasant(CreatePeasant));

        }

        /// <summary>
        /// Exceptions are logged and swallowed so the next interval still runs.
        /// </summary>
        protected override void Run()
        {
            try
            {
                this.InternalRun();
            }
            catch (Exception ex)
            {
                this.LogError("Failure occurred while managing work threads", ex);
            }
        }

        private void InternalRun()
        {
            _partialManager.Reload(_settings.Subscriptions);
        }

        PeasantWorkItem CreatePeasant(KeyValuePair<long, SubscriptionSettings> tSetting)
        {
            IServiceSettings settings = _settings;
            // Each requester runs every 60 seconds for its single subscription.
            var requester = new RequestWorkerItem(tSetting.Value,
                Gallerel.Libraries.Common.Time.TimeHelper.SecondsToMilliseconds(60), this.CurrentUser, ref settings, _requesterIndex++);
            // Requesters join this item's controller rather than the one in Core.
            this.workItemController.AddWorkItem(requester, false);
            return requester;
        }

    }
}
