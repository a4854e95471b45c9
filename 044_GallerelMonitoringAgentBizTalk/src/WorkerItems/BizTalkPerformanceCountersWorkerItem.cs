/*
 * Each run reads every instance of the message-agent performance category on this machine. It
 * turns each instance's counters into one statistic stamped with a shared UTC time, appends that
 * statistic to the instance's history, and pushes the history into the instance's metrics. These
 * writes happen under the source manager's performance-counter lock, with IsUpdating raised, and a
 * finally block lowers the flag even when a read throws. After the read, whether it succeeded or
 * not, throttling is rated from the histories. The throttling resource and the counters are then
 * handed to the source manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Metrics;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    /// Samples the throttling counters of each host of this server (the Windows performance
    /// category of BizTalk's message agent) into the throttling histories and rates them.
    /// </summary>
    public class BizTalkPerformanceCountersWorkerItem : WorkItem
    {
        internal const string MessageAgentCategory = "BizTalk:Message Agent";

        private readonly SourceManager _sourceManager;
        private readonly BizTalkPerformanceCounters _counters;
        private IServiceSettings _settings;

        internal BizTalkPerformanceCountersWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings, BizTalkPerformanceCounters counters)
            : base(interval, currentUser, ref settings)
        {
            _sourceManager = sourceManager;
            _settings = settings;
            _counters = counters;
            WorkItemName = nameof(BizTalkPerformanceCountersWorkerItem);
        }

        protected override void Run()
        {
            try
            {
                var category = new PerformanceCounterCategory(MessageAgentCategory);
                // A single timestamp serves every host in the run, so the statistics and metrics
                // of one run carry the same time.
                var now = DateTime.UtcNow;

                // In this method the dictionaries and queues in _counters change only inside this
                // lock. IsUpdating is true for exactly the span of those changes.
                lock (_sourceManager.PerformanceCountersLock)
                {
                    _counters.IsUpdating = true;
                    try
                    {
                        // Each instance name of the category is treated as a host and keys both
                        // dictionaries in _counters.
                        foreach (var host in category.GetInstanceNames())
                        {
                            var statistic = new Models.Data.Interfaces.ThrottlingStatistic(category.GetCounters(host).ToList()) { LogDateTime = now };

                            // A host seen for the first time gets a new history created with size
                            // 300. The history is kept under its instance name across runs.
                            if (!_counters.ThrottlingLastHistory.TryGetValue(host, out var history))
                                _counters.ThrottlingLastHistory[host] = history = new FixedSizedQueue<IStatistic>(300);
                            history.Enqueue(statistic);

                            // Metrics objects are created the same way, one per host, and they
                            // live as long as _counters.
                            if (!_counters.ThrottlingMetrics.TryGetValue(host, out var metrics))
                                _counters.ThrottlingMetrics[host] = metrics = new ValueMetrics();
                            metrics.PushData(history, now);
                        }
                    }
                    finally
                    {
                        _counters.IsUpdating = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"There is a problem reading the performance counters '{MessageAgentCategory}'", ex);
            }

            // The throttling is rated from the histories read so far, also when this read failed,
            // so the source is answered with what the agent has.
            var throttling = new ThrottlingHelper(ref _settings, _sourceManager.GetThrottlingState()).UpdateThrottlingResource(_counters.ThrottlingLastHistory);
            // The rating and the two hand-offs sit outside the try, so an exception thrown there
            // is not caught or logged here.
            _sourceManager.ResourcesUpdateHealthCheckThrottling(throttling);
            _sourceManager.PerformanceCountersUpdate(_counters);
        }
    }
}
