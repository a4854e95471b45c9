/*
 * Turns the SourceManager's pending CloudHub changes into running per-source workers on each timer
 * tick. Workers of deleted sources are stopped and unregistered. Each new source gets an
 * application id block and a freshly started worker. Updated source objects are handed to the
 * workers already running. The dictionary below and the SourceManager's active list are kept in
 * step by adding and removing the same source objects here. Workers are found for a source by
 * scanning with Mule4ObjectComparer, not by dictionary lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.Mule.Models;
using Gallerel.MonitoringAgent.Mule.Models.Settings;

namespace Gallerel.MonitoringAgent.Mule.WorkerItems
{
    /// <summary>
    /// Keeps one CloudHubsWorkerItem per enabled Mule 4.x source, reconciling with the
    /// SourceManager's deleted, new and updated CloudHub lists, in that order.
    /// </summary>
    public class CloudHubsCoordinatorWorkerItem : WorkItem
    {
        /// <summary>
        /// CloudHub application ids start above the Mule 3.x range and below the hybrid one, so no
        /// application id of one source kind is used by another.
        /// </summary>
        internal const int ApplicationIdBase = 10000000;

        /// <summary>
        /// Keyed by the source object under the dictionary's default equality; deletion and update
        /// scan it with Mule4ObjectComparer instead.
        /// </summary>
        private readonly Dictionary<Mule4Object, CloudHubsWorkerItem> _workerItems = new Dictionary<Mule4Object, CloudHubsWorkerItem>();
        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Starts at 1, so even the first source's block begins 14000 above ApplicationIdBase.
        /// </summary>
        private int _applicationCount = 1;

        internal CloudHubsCoordinatorWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            WorkItemName = "CloudHubsCoordinatorWorkerItem";
            _sourceManager = sourceManager;
            _settings = (ExtendedServiceSettings)settings;
        }

        protected override void Run()
        {
            try
            {
                var comparer = new Mule4ObjectComparer();

                var deleted = _sourceManager.GetDeletedCloudHubs() ?? new List<Mule4Object>();
                foreach (var mule in deleted)
                {
                    // ToList copies the matches first, because removing from a Dictionary while
                    // enumerating it throws.
                    foreach (var worker in _workerItems.Where(w => comparer.Equals(w.Key, mule)).ToList())
                    {
                        worker.Value.Stop();
                        _workerItems.Remove(worker.Key);
                        workItemController.RemoveWorkItem(worker.Value);
                    }

                    _sourceManager._activeCloudHubs.Remove(mule);
                }

                // Reached only if every deletion above went through; an exception jumps to the
                // outer catch and the deleted list is left untrimmed.
                _sourceManager.RemoveFromDeletedCloudHubs(deleted);

                var added = _sourceManager.GetNewCloudHubs();
                foreach (var mule in added)
                {
                    // Each source gets a block of 14000 ids: the first new source 10000000 + 1 *
                    // 14000 = 10014000, the second 10028000. CloudHubsWorkerItem numbers the
                    // source's applications from there.
                    mule.ApplicationIdOffset = ApplicationIdBase + _applicationCount * 14000;
                    _sourceManager._activeCloudHubs.Add(mule);

                    var instance = mule;
                    IServiceSettings settings = _settings;
                    var worker = new CloudHubsWorkerItem(ref instance, TimeHelper.SecondsToMilliseconds(instance.PollingInterval), CurrentUser, ref settings);
                    // Add throws for a key already present, which ends this run in the outer catch
                    // before the new list is trimmed.
                    _workerItems.Add(instance, worker);
                    workItemController.AddWorkItem(worker);
                    worker.Start(true);
                    // Advanced only once the worker is registered and started.
                    _applicationCount++;
                }

                _sourceManager.RemoveFromNewCloudHubs(added);

                foreach (var mule in _sourceManager.GetUpdatedCloudHubsAndReset())
                {
                    try
                    {
                        // Single throws when no worker or more than one matches; the inner catch
                        // logs that and the remaining updates still go through.
                        _workerItems.Single(w => comparer.Equals(w.Key, mule)).Value.UpdateMule(mule);
                    }
                    catch (Exception ex)
                    {
                        LogError("Failed to update CloudHub within " + WorkItemName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to Run the " + WorkItemName, ex);
            }
        }
    }
}
