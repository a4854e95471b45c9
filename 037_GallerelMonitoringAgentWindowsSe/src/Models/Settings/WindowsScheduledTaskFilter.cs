/*
 * Implements IFilter with a single filter string and nothing else.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class WindowsScheduledTaskFilter : IFilter
{
    #region Permission Members

    public string Filter { get; set; }

    #endregion
}
