namespace Gallerel.Agent.AzureLogicApps.Models
{
    /// <summary>
    /// The Azure Logic Apps agent's settings file (Settings.json beside its host) as the database
    /// installer reads it: the agent database's connection string and the SqlPackage connection
    /// options. 048's classic agent names the same class with its monitoring members besides; this one
    /// stays internal so that a host referencing both (053) sees only the agent's.
    /// </summary>
    internal class SettingsModel
    {
        public string MonitorAgentConnectionString { get; set; }
        public bool SourceEncryptConnection { get; set; }
        public bool SourceTrustServerCertificate { get; set; }
        public bool TargetEncryptConnection { get; set; }
        public bool TargetTrustServerCertificate { get; set; }
    }
}
