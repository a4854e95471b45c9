/*
 * Base settings that hold only an on/off switch and a description.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public abstract class ConfigurableSettings
{
    #region Public Properties

    public bool Enabled { get; set; }
    public string Description { get; set; }

    #endregion
}
