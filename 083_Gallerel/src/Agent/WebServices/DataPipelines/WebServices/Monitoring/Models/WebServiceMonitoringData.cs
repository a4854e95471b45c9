/*
 * Mutable input for one web service check: its identity, polling interval, last server response,
 * application, configuration and response-time thresholds. The processor checks
 * InitialCollectionComplete first, then Delete, and only otherwise evaluates ServerData together
 * with WebServiceConfiguration.
 */
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models
{
    public class WebServiceMonitoringData
    {
        public string? Name { get; set; } = null;
        public string? Uri { get; set; } = null;
        public int PollingInterval { get; set; } = 0;
        /// <summary>
        /// Defaults to an empty instance, so status evaluation is skipped only when a sender sets
        /// this to null explicitly.
        /// </summary>
        public ServerData? ServerData { get; set; } = new ServerData();
        public Application Application { get; set; } = new Application();
        public WebServiceConfiguration? WebServiceConfiguration { get; set; } = null;
        public long WarningAverageResponseTime { get; set; } = 0;
        public long WarningSamplesCount { get; set; } = 0;
        public long ErrorAverageResponseTime { get; set; } = 0;
        public long ErrorSamplesCount { get; set; } = 0;
        public bool InitialCollectionComplete { get; set; } = false;
        public bool Delete { get; set; } = false;
    }
}
