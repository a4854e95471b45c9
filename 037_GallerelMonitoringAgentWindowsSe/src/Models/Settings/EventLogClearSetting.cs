/*
 * Pairs a clear time, kept as text, with an address string.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class EventLogClearSetting
{
    public string ClearDateTime { get; set; }
    public string Address { get; set; }
}
