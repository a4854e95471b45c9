/*
 * A scheduled work item that, on each run, times itself with a stopwatch and logs the elapsed
 * milliseconds at debug level; any exception is caught and logged as an error rather than escaping
 * Run.
 */
using System;
using System.Diagnostics;
using Gallerel.MonitoringAgent.MessageQueue.Managers;
using Gallerel.MonitoringAgent.MessageQueue.Models;

namespace Gallerel.MonitoringAgent.MessageQueue.WorkerItems
{
    public class QueueWorkerItem : VALRITO.Libraries.Service.WorkItems.Base.WorkItem
    {
        private ExtendedServiceSettings _settings;
        private SourceManager _sourceManager;

        internal QueueWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref VALRITO.Libraries.Service.Contracts.IServiceSettings settings) :
            base(interval, currentUser, ref settings, null)
        {
            WorkItemName = "QueueWorkerItem";

            // The explicit cast throws InvalidCastException unless settings is an
            // ExtendedServiceSettings; a null settings stays null.
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
        }

        protected override void Run()
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Elapsed is read right after Start, so the logged figure covers only the gap
                // between these two calls.
                LogDebug($"Time used to query queues {sw.Elapsed.TotalMilliseconds} ms", null);

                sw.Stop();
            }
            catch (Exception exc)
            {
                LogError($"Failed to archive graph data", exc);
            }
        }

    }
}
