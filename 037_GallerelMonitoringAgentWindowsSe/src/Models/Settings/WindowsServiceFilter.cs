/*
 * Holds one pair of filters, one on the display name and one on the service name.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class WindowsServiceFilter
{
    #region Permission Members

    public string DisplayNameFilter { get; set; }
    public string ServiceNameFilter { get; set; }

    #endregion
}
