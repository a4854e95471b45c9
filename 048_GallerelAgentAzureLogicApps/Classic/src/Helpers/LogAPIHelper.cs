using System;
using System.Linq;
using System.Threading.Tasks;

using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;

using log4net;

using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    /// <summary>
    /// Sends a subscription's workflow runs not logged yet to its Log API: the runs are shared
    /// out to ThreadSyncWorkers, one a processor, that take them one by one.
    /// </summary>
    internal class LogAPIHelper
    {
        private static readonly ILog _log = LogManager.GetLogger("LogAPIHelper");

        private ExtendedServiceSettings _settings;
        private ThreadSyncHelper _threadSyncHelper;

        public LogAPIHelper(ref IServiceSettings settings)
        {
            _settings = (ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// The failed-run worker (largeRecords) logs the runs that failed, the other all the rest.
        /// </summary>
        public void SyncEvents(SubscriptionSettings subscription, IAzureApiConnection azureApiConnection, bool largeRecords)
        {
            var dbSubscription = new SubscriptionsDataAccess(_settings.MonitorAgentConnectionString).SelectByUniqueKey(subscription.GetAzureId);
            if (dbSubscription == null)
            {
                _log.Warn($"The subscription '{subscription.Name}' ({subscription.AzureId}) is not in the agent database yet; nothing to log");
                return;
            }

            var dbWorkflowRuns = new WorkflowRunsDataAccess(_settings.MonitorAgentConnectionString).SelectNotLoggedRecords(dbSubscription.SubscriptionId)
                .Where(r => Strings.Compare(r.Status, "Failed", true) == largeRecords)
                .ToList();

            if (dbWorkflowRuns.Count == 0)
            {
                return;
            }

            _threadSyncHelper = new ThreadSyncHelper(subscription, azureApiConnection, dbWorkflowRuns);

            var workers = Enumerable.Range(1, Math.Min(Environment.ProcessorCount, dbWorkflowRuns.Count))
                .Select(i => new ThreadSyncWorker(ref _settings, _threadSyncHelper, $"ThreadSyncWorker-{subscription.Name}-{(largeRecords ? "Failed" : "Runs")}-{i}"))
                .ToList();
            workers.ForEach(_threadSyncHelper.Add);

            Task.WaitAll(workers.Select(w => Task.Run(() => w.StartSyncEvents())).ToArray());

            _log.Info($"Subscription '{subscription.Name}': {_threadSyncHelper.DebugRunCount} runs, {_threadSyncHelper.DebugEventCount} log events, {_threadSyncHelper.DebugErrorCount} errors");
        }

        public void Stop()
        {
            _threadSyncHelper?.Stop();
        }
    }
}
