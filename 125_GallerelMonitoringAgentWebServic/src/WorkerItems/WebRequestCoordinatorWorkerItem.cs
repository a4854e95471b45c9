/*
 * Work item that keeps one WebRequestWorkerItem per active web service, in step with the
 * configuration changes reported by SourceManager. Each run handles deleted, then new, then
 * updated services. Deleted services are stopped and removed from the dictionary, the work item
 * controller and the active list. New services join the active list and get a started worker.
 * Updated services are passed to their existing worker. Services are matched with
 * WebServiceComparer, and each list is handed back to SourceManager once processed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WebServices.Models;

namespace Gallerel.MonitoringAgent.WebServices.WorkerItems
{
    public class WebRequestCoordinatorWorkerItem : WorkItem
    {
        /// <summary>
        /// Keys are the WebService instances taken from the active list, so lookups elsewhere go
        /// through the comparer rather than the dictionary's own equality.
        /// </summary>
        public Dictionary<WebService, WebRequestWorkerItem> _webRequestWorkerItems;
        private ExtendedServiceSettings _settings;
        private SourceManager _sourceManager;

        internal WebRequestCoordinatorWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            this.WorkItemName = "WebRequestCoordinatorWorkerItem";

            _sourceManager = sourceManager;
            _settings = (ExtendedServiceSettings)settings;
            _webRequestWorkerItems = new Dictionary<WebService, WebRequestWorkerItem>();
        }

        protected override void Run()
        {
            try
            {
                UpdateWebRequestWorkerItems();
            }
            catch (Exception ex)
            {
                LogError("Failure occurred while managing web resource threads", ex);
            }
        }

        private void UpdateWebRequestWorkerItems()
        {
            var comparer = new WebServiceComparer();

            // Get all web services that has been deleted in the configuration during last poll.
            List<WebService> deletedWebServices = _sourceManager.GetDeletedServices();

            foreach (WebService service in deletedWebServices)
            {
                // Single() below throws if the comparer matches more than one entry, which ends
                // this run through the catch in Run.
                List<KeyValuePair<WebService, WebRequestWorkerItem>> list = _webRequestWorkerItems.Where(wrw => comparer.Equals(wrw.Key, service)).ToList();

                if (list != null && list.Count > 0)
                {
                    KeyValuePair<WebService, WebRequestWorkerItem> pair = list.Single();

                    // The worker is stopped before it is removed from the dictionary and the
                    // controller.
                    pair.Value.Stop();

                    _webRequestWorkerItems.Remove(pair.Key);
                    workItemController.RemoveWorkItem(pair.Value);

                    _sourceManager._activeWebServices.Remove(pair.Key);
                }
            }

            _sourceManager.RemoveFromDeletedServices(deletedWebServices);

            // Get all new web services that has been added in the configuration during last poll.
            List<WebService> newWebServices = _sourceManager.GetNewServices();

            foreach (WebService service in newWebServices)
            {
                _sourceManager._activeWebServices.Add(service);

                // The instance is read back from the active list through the comparer. Single()
                // throws if an equal service was already active.
                WebService svc = _sourceManager._activeWebServices.Where(s => comparer.Equals(s, service)).Single();

                IServiceSettings settings = _settings;

                // PollingInterval is in seconds; the worker interval is given in milliseconds.
                WebRequestWorkerItem worker = new WebRequestWorkerItem(ref svc, TimeHelper.SecondsToMilliseconds(svc.PollingInterval), base.CurrentUser, ref settings);
                _webRequestWorkerItems.Add(svc, worker);
                workItemController.AddWorkItem(worker, false);

                worker.Start(true);
            }

            _sourceManager.RemoveFromNewServices(newWebServices);

            // Get all web services that has been updated in the configuration during last poll.
            List<WebService> updatedServicesAndReset = _sourceManager.GetUpdatedServicesAndReset();

            foreach (WebService service in updatedServicesAndReset)
            {
                try
                {
                    // Single() throws when no worker exists for the updated service; the empty
                    // catch skips that service and moves on to the next.
                    WebRequestWorkerItem worker2 = _webRequestWorkerItems.Where(kvp => comparer.Equals(kvp.Key, service)).Single().Value;

                    worker2.UpdateWebService(service);
                }
                catch
                {
                }
            }
        }
    }
}
