using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql
{
    /// <summary>
    /// Settings of a count check with a fixed statement.
    /// </summary>
    public class StaticCountSettings : SettingsEvaluation
    {
    }
}
