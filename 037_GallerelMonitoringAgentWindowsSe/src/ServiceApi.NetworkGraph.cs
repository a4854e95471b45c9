/*
 * Fills a line-graph response for one network entry, identified by key, from a cached result
 * object that is dynamic, so its members are resolved only at run time. It sets the graph name and
 * a time scale with a megabit-per-second axis. When that key has usage history, it builds two
 * series from one set of statistics: upload in blue, then download in olive.
 */
using Flurl;
using Flurl.Http;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Models = Gallerel.MonitoringAgent.WindowsServer.Models;
using System.ServiceModel.Web;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using YAxesScale = Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IDynamicValues
    {
        #region Graphs

        #region Network
        /// <summary>
        /// Processes the network graph.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="graphAction">The graph action.</param>
        /// <param name="response">The response.</param>
        /// <param name="crm">The cached result model.</param>
        private void ProcessNetworkGraph(string key, GraphAction graphAction, GraphLineResponse response, dynamic crm)
        {
            response.Name = "Network";

            response.Options = GetTimeScale(graphAction, new List<YAxesScale.IYAxesScale>
            {
                new YAxesScale.LineYAxesLable("Megabit per second")
            });

            // Without history for the key, no datasets are added and the response keeps only its
            // name and options, even if metrics exist for that key.
            if (crm.NetworksUsageLastHistory.ContainsKey(key))
            {
                List<IStatistic> statistics = null;

                if (crm.NetworksMetrics.ContainsKey(key))
                {
                    // The metrics lookup is separate from the history lookup, so a key can have
                    // history without metrics.
                    statistics = GetMetrics(graphAction, crm.NetworksMetrics[key]);
                }

                // A null result from GetMetrics, or no metrics entry, falls back to the full
                // cached history.
                if (statistics == null)
                {
                    statistics = crm.NetworksUsageLastHistory[key].GetData();
                }

                PopulateLabelsIfEmpty(response, statistics);

                // _settings is passed by ref, so each conversion call may reassign the shared
                // field.
                LineDoubleDataSet dataset = NetworkHelper.ConvertUploadToLineDoubleDataSet(ref _settings, statistics, key);

                dataset = DataSetHelper.SetColor(dataset, DefaultColor.Blue);

                response.Datasets.Add(dataset);

                // Both series come from the same statistics, so they line up with the labels
                // filled above.
                dataset = NetworkHelper.ConvertDownloadToLineDoubleDataSet(ref _settings, statistics, key);

                dataset = DataSetHelper.SetColor(dataset, DefaultColor.Olive);

                response.Datasets.Add(dataset);
            }
        }
        #endregion
        #endregion
    }
}
