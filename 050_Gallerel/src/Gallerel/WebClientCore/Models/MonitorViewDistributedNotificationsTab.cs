/*
 * Tab id plus filter and column flags for a notifications tab. The date-time and alarm plugin
 * filters default on, and the other two flags default off.
 */
namespace Gallerel.WebClientCore.Models;

public class MonitorViewDistributedNotificationsTab
{
    public string TabId { get; set; } = string.Empty;

    public bool DateTimeFilter { get; set; } = true;

    public bool AlarmPluginFilter { get; set; } = true;

    public bool MonitorViewFilter { get; set; }

    public bool MonitorViewColumn { get; set; }
}
