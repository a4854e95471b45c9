/*
 * Periodic work item that pushes each active service's latest response-time history into that
 * service's metrics. At most once every two minutes it also writes a snapshot of every active
 * service's name, URI and response-time metrics to a JSON file through SourceManager. It reads the
 * SourceManager's active service list, which WebRequestCoordinatorWorkerItem also adds to and
 * removes from. Any exception is logged and ends the current run.
 */
using System;
using System.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;

using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WebServices.Models.Metrics;

namespace Gallerel.MonitoringAgent.WebServices.WorkerItems
{
    public class MetricsWorkerItem : WorkItem
    {
        #region Fields.

        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Starts at construction time, so the first file write happens at least two minutes after
        /// the item is created.
        /// </summary>
        private DateTime _lastSave = DateTime.UtcNow;

        #endregion

        #region Constructors.

        internal MetricsWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            this.WorkItemName = "MetricsWorkerItem";

            // The cast throws InvalidCastException if the settings are not
            // ExtendedServiceSettings.
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
        }

        #endregion

        #region Methods.

        protected override void Run()
        {
            try
            {
                Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();

                foreach (WebService webService in _sourceManager._activeWebServices)
                {
                    IStatistic lastResponseTime = webService.ResponseTimesLastHistory.GetLastOrDefault();

                    // Services with no recorded response yet are skipped, so their metrics stay
                    // unchanged.
                    if (lastResponseTime != null)
                    {
                        // The time of the newest statistic is passed along with the whole history.
                        webService.ResponseTimesMetrics.PushData(webService.ResponseTimesLastHistory, lastResponseTime.LogDateTime);
                    }
                }

                // Only save to file every 2 minutes.
                if (_lastSave.AddMinutes(2) < DateTime.UtcNow)
                {
                    MetricsModel model = new MetricsModel();

                    foreach (WebService webService in _sourceManager._activeWebServices)
                    {
                        var metrics = new MetricsInFile
                        {
                            Name = webService.Name,
                            Uri = webService.Uri,
                            ResponseTime =
                                new ResponseTimeMetricsInFile(webService.ResponseTimesMetrics)
                        };

                        model.Metrics.Add(metrics);
                    }

                    SourceManager.WriteToMetricsFileJson(model);

                    // Updated only after a successful write; if the write throws, the next run
                    // tries again.
                    _lastSave = DateTime.UtcNow;
                }

                stopWatch.Stop();
            }
            catch (Exception ex)
            {
                LogError("There is a problem to archive the graph data.", ex);
            }
        }

        #endregion
    }
}
