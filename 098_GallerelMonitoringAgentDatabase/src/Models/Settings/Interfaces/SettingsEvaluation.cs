namespace Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces
{
    /// <summary>
    /// Base of the settings an execution result is evaluated against.
    /// </summary>
    public abstract class SettingsEvaluation
    {
    }
}
