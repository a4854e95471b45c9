namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces
{
    /// <summary>
    /// The agent database's connection string, as the scope's settings give it (the modern
    /// agent's SettingsModel); DapperContext reads it.
    /// </summary>
    public interface IAgentDatabaseSettings
    {
        string MonitorAgentConnectionString { get; }
    }
}
