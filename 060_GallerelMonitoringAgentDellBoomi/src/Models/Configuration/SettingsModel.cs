using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration
{
    /// <summary>
    /// Root of the agent settings file.
    /// </summary>
    public class SettingsModel
    {
        public string Environment { get; set; }

        public bool Debug { get; set; }

        public string Version { get; set; }

        public string CultureInfo { get; set; }

        /// <summary>
        /// The total rate of API requests that can be made over the 5-minute defined time interval.
        /// </summary>
        public double GlobalRateOfApiRequests { get; set; }

        /// <summary>
        /// The rate of API requests to /ExecutionRecord endpoint that can be made over the 5-minute defined time interval.
        /// </summary>
        public double ExecutionRecordsRateOfApiRequests { get; set; }

        /// <summary>
        /// One entry per monitored account.
        /// </summary>
        public List<BoomiMonitoring> Boomies { get; set; }

        /// <summary>
        /// The AtomSphere platform API; each account's calls go to {ApiUri}{AccountId}/.
        /// </summary>
        public string ApiUri { get; set; } = "https://api.boomi.com/api/rest/v1/";
    }
}
