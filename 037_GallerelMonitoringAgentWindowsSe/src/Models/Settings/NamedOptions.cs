/*
 * Adds a name to the basic options.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class NamedOptions : BasicOptions
{
    #region Public Properties

    public string Name { get; set; }

    #endregion
}
