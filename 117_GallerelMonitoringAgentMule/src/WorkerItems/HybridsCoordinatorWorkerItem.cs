/*
 * Turns the SourceManager's pending hybrid changes into running per-source workers on each timer
 * tick. Deleted sources lose their worker, which is stopped and unregistered. New sources get an
 * id block from 20014000 upward and a started worker. Updated source objects are passed to the
 * matching worker. The coordinator's dictionary and the SourceManager's active hybrid list are
 * kept in step by adding and removing the same objects here. Matching uses Mule4ObjectComparer
 * scans rather than the dictionary's own lookup.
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
    /// Keeps one HybridsWorkerItem per enabled Mule 4.x source, reconciling with the
    /// SourceManager's deleted, new and updated hybrid lists, in that order.
    /// </summary>
    public class HybridsCoordinatorWorkerItem : WorkItem
    {
        /// <summary>
        /// Hybrid application ids start above the Mule 3.x and CloudHub ranges, so no application
        /// id of one source kind is used by another.
        /// </summary>
        internal const int ApplicationIdBase = 20000000;

        /// <summary>
        /// Keyed by the source object with default equality; deletion and update find entries
        /// through Mule4ObjectComparer instead.
        /// </summary>
        private readonly Dictionary<Mule4Object, HybridsWorkerItem> _workerItems = new Dictionary<Mule4Object, HybridsWorkerItem>();
        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Starts at 1, so the first hybrid block begins at 20014000, not at ApplicationIdBase.
        /// </summary>
        private int _applicationCount = 1;

        internal HybridsCoordinatorWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            WorkItemName = "HybridsCoordinatorWorkerItem";
            _sourceManager = sourceManager;
            _settings = (ExtendedServiceSettings)settings;
        }

        protected override void Run()
        {
            try
            {
                var comparer = new Mule4ObjectComparer();

                var deleted = _sourceManager.GetDeletedHybrids() ?? new List<Mule4Object>();
                foreach (var mule in deleted)
                {
                    // The matches are copied with ToList before removal, since a Dictionary cannot
                    // be changed while it is being enumerated.
                    foreach (var worker in _workerItems.Where(w => comparer.Equals(w.Key, mule)).ToList())
                    {
                        worker.Value.Stop();
                        _workerItems.Remove(worker.Key);
                        workItemController.RemoveWorkItem(worker.Value);
                    }

                    _sourceManager._activeHybrids.Remove(mule);
                }

                // Skipped when any deletion above throws; the outer catch then logs and the
                // deleted list keeps its entries.
                _sourceManager.RemoveFromDeletedHybrids(deleted);

                var added = _sourceManager.GetNewHybrids();
                foreach (var mule in added)
                {
                    // Blocks are 14000 ids apart: the first new hybrid gets 20014000, the second
                    // 20028000.
                    mule.ApplicationIdOffset = ApplicationIdBase + _applicationCount * 14000;
                    _sourceManager._activeHybrids.Add(mule);

                    var instance = mule;
                    IServiceSettings settings = _settings;
                    var worker = new HybridsWorkerItem(ref instance, TimeHelper.SecondsToMilliseconds(instance.PollingInterval), CurrentUser, ref settings);
                    // A key already in the dictionary makes Add throw, ending the run in the outer
                    // catch before RemoveFromNewHybrids.
                    _workerItems.Add(instance, worker);
                    workItemController.AddWorkItem(worker);
                    worker.Start(true);
                    // Only advanced after the worker is registered and started.
                    _applicationCount++;
                }

                _sourceManager.RemoveFromNewHybrids(added);

                foreach (var mule in _sourceManager.GetUpdatedHybridsAndReset())
                {
                    try
                    {
                        // No match or several matches make Single throw; that is logged and the
                        // loop moves on to the next update.
                        _workerItems.Single(w => comparer.Equals(w.Key, mule)).Value.UpdateMule(mule);
                    }
                    catch (Exception ex)
                    {
                        LogError("Failed to update hybrid within " + WorkItemName, ex);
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
