/*
 * Shares one subscription's pending workflow runs among worker threads. The constructor copies the
 * runs into a concurrent queue, and each worker pulls runs through TryGetNextWorkflowRun until it
 * returns false, registering itself via Add. Stop makes later pulls return false but leaves queued
 * runs in place. Workers bump shared run, event and error counters atomically, and
 * GetFilterConfiguration picks which log settings apply for a resource group and run status.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;

using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    public class ThreadSyncHelper
    {
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger("ThreadSyncHelper");

        private readonly SubscriptionSettings _subscription;
        private readonly IAzureApiConnection _azureApiConnection;
        private readonly ConcurrentQueue<DbWorkflowRun> dbWorkflowRunsQueue;
        /// <summary>
        /// These counters change only through the Interlocked increments below and are read through
        /// the Debug properties.
        /// </summary>
        private int _debugRunCount = 0;
        private int _debugEventCount = 0;
        private int _debugErrorCount = 0;
        private bool _stop = false;
        private readonly object nextLock = new object();
        private readonly object workersLock = new object();
        private List<ThreadSyncWorker> _workers;

        public List<ThreadSyncWorker> Workers => _workers;

        public IAzureApiConnection azureApiConnection => _azureApiConnection;

        public int DebugRunCount => _debugRunCount;
        public int DebugEventCount => _debugEventCount;

        public int DebugErrorCount => _debugErrorCount;

        /// <summary>
        /// Returns false once Stop has been called or the queue is empty. The stop flag is read
        /// before taking the lock, so a call that already passed that check can still dequeue one
        /// more run.
        /// </summary>
        internal bool TryGetNextWorkflowRun(out DbWorkflowRun dbWorkflowRun)
        {
            if (_stop)
            {
                dbWorkflowRun = null;
                return false;
            }

            lock (nextLock)
            {
                if (!dbWorkflowRunsQueue.IsEmpty)
                {
                    return dbWorkflowRunsQueue.TryDequeue(out dbWorkflowRun);
                }

                dbWorkflowRun = null;
                return false;
            }
        }

        public SubscriptionSettings Subscription => _subscription;

        public ThreadSyncHelper(SubscriptionSettings subscription, IAzureApiConnection azureApiConnection, List<DbWorkflowRun> dbWorkflowRuns)
        {
            _subscription = subscription;
            _azureApiConnection = azureApiConnection;
            // The queue is filled from the list once, so later changes to the passed list do not
            // affect what workers receive.
            dbWorkflowRunsQueue = new ConcurrentQueue<DbWorkflowRun>(dbWorkflowRuns);
            _workers = new List<ThreadSyncWorker>();
        }

        /// <summary>
        /// Precedence from lowest to highest is: the subscription log, its FailedRun, the matching
        /// resource group, then that group's FailedRun. For example, a "Failed" run in a group with
        /// UseResourceGroupSettings set and no FailedRun gets the group settings, not the
        /// subscription's FailedRun.
        /// </summary>
        public LogSettingsBase GetFilterConfiguration(string resourceGroupName, string status)
        {
            LogSettingsBase logConfiguration = Subscription.Log;

            if (Strings.Compare(status, "Failed", true) && Subscription.Log.FailedRun != null)
            {
                logConfiguration = Subscription.Log.FailedRun;
            }

            // Only the first group whose name matches is used. A group with
            // UseResourceGroupSettings false keeps the subscription choice.
            var resourceGroup = Subscription.ResourceGroups.FirstOrDefault(r => Strings.Compare(r.Name, resourceGroupName, true));

            if (resourceGroup != null && resourceGroup.UseResourceGroupSettings)
            {
                logConfiguration = resourceGroup;

                if (Strings.Compare(status, "Failed", true) && resourceGroup.FailedRun != null)
                {
                    logConfiguration = resourceGroup.FailedRun;
                }
            }

            return logConfiguration;
        }

        /// <summary>
        /// Only sets the flag. Each worker stops when its next TryGetNextWorkflowRun call returns
        /// false.
        /// </summary>
        internal void Stop()
        {
            _stop = true;
        }

        /// <summary>
        /// The lock serializes registrations from several threads. The Workers property returns
        /// this same list without taking the lock.
        /// </summary>
        internal void Add(ThreadSyncWorker threadSyncWorker)
        {
            lock(workersLock)
            {
                _workers.Add(threadSyncWorker);
            }
        }

        /// <summary>
        /// Interlocked keeps concurrent increments from different workers from losing counts.
        /// </summary>
        internal void IncrementEventCount()
        {
            _ = System.Threading.Interlocked.Increment(ref _debugEventCount);
        }

        internal void IncrementRunCount()
        {
            _ = System.Threading.Interlocked.Increment(ref _debugRunCount);
        }

        internal void IncrementErrorCount()
        {
            _ = System.Threading.Interlocked.Increment(ref _debugErrorCount);
        }
    }
}
