namespace Gallerel.WebClientCore.Models;

/// <summary>
/// Settings for one distributed notifications tab. Each flag switches one filter, column or header
/// on or off, and the defaults apply when a caller sets nothing.
/// </summary>
public class MonitorViewDistributedNotificationsTab
{
    /// <summary>
    /// Defaults to empty, so a caller that needs a distinct element id must set it.
    /// </summary>
    public string TabId { get; set; } = string.Empty;
    /// <summary>
    /// display header with DateTime of last update "(2023-09-10 17:38) 
    /// </summary>
    public bool DateTimeFilter { get; set; } = true;
    /// <summary>
    /// MonitorView Filter is shown 
    /// </summary>
    public bool MonitorViewFilter { get; set; } = false;
    /// <summary>
    /// Alarm Plugin Filter is Shown
    /// </summary>
    public bool AlarmPluginFilter { get; set; } = true;
    /// <summary>
    /// MonitorView Column is shown
    /// </summary>
    public bool MonitorViewColumn { get; set; } = false;
}
