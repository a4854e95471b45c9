/*
 * Adds an on/off switch, a description and a duration to the inherited error and warning limits.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public abstract class ConfigurableLimit : Limit
{
    #region Public Properties

    public bool Enabled { get; set; }
    public string Description { get; set; }
    public int Duration { get; set; }

    #endregion
}
