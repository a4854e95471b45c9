using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings
{
    /// <summary>
    /// Root of the agent's settings file (Core.RefreshToLatestVersion brings older files up to
    /// version 1.5); each entry in DynamicCRMOnlines is one monitored instance.
    /// </summary>
    public class SettingsModel
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }
        public string MonitorAgentConnectionString { get; set; }
        public bool SourceEncryptConnection { get; set; }
        public bool SourceTrustServerCertificate { get; set; }
        public bool TargetEncryptConnection { get; set; }
        public bool TargetTrustServerCertificate { get; set; }
        public List<DynamicsCRMObject> DynamicCRMOnlines { get; set; }
    }
}
