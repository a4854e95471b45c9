/*
 * Adds a name to the error and warning time spans.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class NamedTime : Time
{
    #region Public Properties

    public string Name { get; set; }

    #endregion
}
