using System.Collections.Generic;

using Gallerel.Libraries.Service.Models;

using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Models
{
    /// <summary>
    /// Service settings of the classic agent, filled from the settings file by
    /// ServiceApi.UpdateServiceSettingsFromModel and read by Core, the work items and the routes.
    /// </summary>
    public class ExtendedServiceSettings : ServiceSettings
    {
        public List<SubscriptionSettings> Subscriptions { get; set; } = new List<SubscriptionSettings>();

        public string MonitorAgentConnectionString { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }
        public bool ExtendedDebug { get; set; }

        /// <summary>
        /// True when the host runs as a console program rather than as a service.
        /// </summary>
        public bool IsUserInteractive { get; set; } = System.Environment.UserInteractive;

        public int DaysToKeepWorkflowRuns { get; set; }
        public int DaysToKeepSuccessfulWorkflowRuns { get; set; }
        public int DaysToKeepResourceLogs { get; set; }

        public bool SourceTrustServerCertificate { get; set; }
        public bool SourceEncryptConnection { get; set; }
        public bool TargetTrustServerCertificate { get; set; }
        public bool TargetEncryptConnection { get; set; }
    }
}
