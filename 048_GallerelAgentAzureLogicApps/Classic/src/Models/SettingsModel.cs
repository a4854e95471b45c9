using System.Collections.Generic;

using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Models
{
    /// <summary>
    /// The classic agent's settings file (Settings.json), upgraded by Core.RefreshToLatestVersion.
    /// </summary>
    public class SettingsModel
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public bool ExtendedDebug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }

        public string MonitorAgentConnectionString { get; set; }

        public int DaysToKeepWorkflowRuns { get; set; }
        public int DaysToKeepSuccessfulWorkflowRuns { get; set; }
        public int DaysToKeepResourceLogs { get; set; }

        public bool SourceTrustServerCertificate { get; set; }
        public bool SourceEncryptConnection { get; set; }
        public bool TargetTrustServerCertificate { get; set; }
        public bool TargetEncryptConnection { get; set; }

        public List<SubscriptionSettings> Subscriptions { get; set; } = new List<SubscriptionSettings>();

        /// <summary>
        /// The settings of a new agent: the latest version, no subscriptions, a month of workflow
        /// runs and a week of successful ones.
        /// </summary>
        public static SettingsModel DefaultSettings()
        {
            return new SettingsModel
            {
                Environment = "Test",
                Version = "3.3",
                CultureInfo = "en-US",
                DaysToKeepWorkflowRuns = 30,
                DaysToKeepSuccessfulWorkflowRuns = 7,
                DaysToKeepResourceLogs = 30,
                SourceEncryptConnection = true,
                TargetEncryptConnection = true,
                TargetTrustServerCertificate = true
            };
        }
    }
}
