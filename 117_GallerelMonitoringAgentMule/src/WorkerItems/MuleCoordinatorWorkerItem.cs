using log4net;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.Mule.Models;
using System;
using System.Collections.Generic;
using System.Linq;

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
    /// Runs periodically and reconciles the set of MuleWorkerItems with the SourceManager's
    /// deleted, new and updated lists, in that order.
    /// </summary>
    public class MuleCoordinatorWorkerItem : WorkItem
    {
        public Dictionary<MuleObject, MuleWorkerItem> _muleWorkerItems;
        private ExtendedServiceSettings _settings;
        private SourceManager _sourceManager;
        /// <summary>
        /// Starts at 1, so the first Mule's ApplicationIds begin at 14000, the second at 28000; the
        /// counter is never decreased when a Mule is removed.
        /// </summary>
        private int _applicationCount = 1;

        /// <summary>
        /// MuleCoordinatorWorkerItem constructor.
        /// </summary>
        /// <param name="interval">Interval to run WorkItem. Default is once every hour (3600000 ms).</param>
        /// <param name="currentUser">What user are we currently running as.</param>
        internal MuleCoordinatorWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            WorkItemName = "MuleCoordinatorWorkerItem";

            _sourceManager = sourceManager;
            _settings = (ExtendedServiceSettings)settings;
            _muleWorkerItems = new Dictionary<MuleObject, MuleWorkerItem>();
        }

        /// <summary>
        /// Data gets collected and processed here, do some work!
        /// </summary>
        protected override void Run()
        {
            try
            {
                UpdateMuleWorkerItems();

            }
            catch (Exception ex)
            {
                // Any failure is logged and retried on the next run; changes already applied
                // before it are not rolled back.
                LogError("Failed to Run the " + WorkItemName, ex);
            }
        }

        /// <summary>
        /// Compare running worker items with updated and new ones, takes necessary actions.
        /// </summary>
        private void UpdateMuleWorkerItems()
        {
            // Identity is Name plus Address compared case-insensitively, not object reference.
            MuleObject.MuleObjectComparer comparer = new MuleObject.MuleObjectComparer();

            // Get Deleted Mules from SourceManager.
            var deletedMules = _sourceManager.GetDeletedMules();
            foreach (MuleObject mule in deletedMules)
            {
                // Single below throws if two keys compare equal, which would abort the rest of
                // this run.
                var muleInstance = _muleWorkerItems.Where(wrw => comparer.Equals(wrw.Key, mule)).ToList();
                if (muleInstance != null && muleInstance.Count > 0)
                {
                    // Stopped before removal so it does not run again after leaving the
                    // controller.
                    var workerInstance = muleInstance.Single();
                    workerInstance.Value.Stop();
                    _muleWorkerItems.Remove(workerInstance.Key);

                    // Remove worker
                    workItemController.RemoveWorkItem(workerInstance.Value);

                    // Remove from settings, IMPORTANT.
                    _sourceManager._activeMules.Remove(mule);

                }
            }
            // Clean-up
            _sourceManager.RemoveFromDeletedMules(deletedMules);


            // Get New ones from SourceManager
            var newMules = _sourceManager.GetNewMules();

            if (newMules != null)
            {
                // Deletions are handled first, so a Mule deleted and re-added in the same pass
                // gets a fresh worker and a new, higher offset.
                foreach (MuleObject mule in newMules)
                {
                    try
                    {
                    // NO apps will overlap between Hybrids, CloudHub or Mules.
                    // If One App exists at both e.g. Hybrids and Cloudhub AND is the SAME applications the monitoring will fail!
                    mule.ApplicationIdOffset = _applicationCount * 14000;

                    // Add to settings, IMPORTANT.
                    _sourceManager._activeMules.Add(mule);

                    // Create a new WorkItem for the new Mule instance to monitor

                    // Get updated Mule instance from the Settings Manager
                    var muleInstance = _sourceManager._activeMules.Where(s => comparer.Equals(s, mule)).Single();

                    // New Settings have been set by SourceManager
                    IServiceSettings settings = _settings;

                    // Add the new Mule to the list of available mules and to the main Library
                    var muleWokerItem = new MuleWorkerItem(ref muleInstance, TimeHelper.SecondsToMilliseconds(muleInstance.PollingInterval), CurrentUser, ref settings);

                    // Add worker item to worker list
                    _muleWorkerItems.Add(muleInstance, muleWokerItem);

                    // Add to the work item controller
                    workItemController.AddWorkItem(muleWokerItem);

                    // Start it right away!
                    muleWokerItem.Start(true);

                    // Update Client count
                    _applicationCount += 1;
                    }
                    catch (Exception ex)
                    {
                        LogError("Failed to add mule within " + WorkItemName, ex);
                    }
                }

                // Clean-up
                _sourceManager.RemoveFromNewMules(newMules);
            }

            // Get Changed/Updated Mules from SourceManager
            var updatedMules = _sourceManager.GetUpdatedMulesAndReset();

            // Each update is isolated in its own try, so one unknown Mule does not block the rest.
            foreach (MuleObject mule in updatedMules)
            {
                try
                {
                    // Get the instance from the WorkerItemList
                    var muleInstance = _muleWorkerItems.Where(kvp => comparer.Equals(kvp.Key, mule)).Single();
                    // Single throws when no running worker matches, e.g. an update for a Mule
                    // never added; it is only logged.
                    muleInstance.Value.UpdateMule(mule);
                }
                catch (Exception ex)
                {
                    LogError("Failed to update mule within " + WorkItemName, ex);
                }
            }
        }
    }
}
