/*
 * Bundles an alarm with its monitor views and a map from int keys to changed resources; the
 * constructor creates all three empty, so callers can add to them at once.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Class to bundle a alarm with monitor views (and monitor instance).
/// Used in front = not saved.
/// </summary>
public class AlarmGroup
{
    public AlarmGroup()
    {
        Alarm = new Alarm();
        MonitorViews = new List<MonitorView>();
        ChangedResourcesByMonitorView = new Dictionary<int, List<Resource>>();
    }

    public Alarm Alarm { get; set; }
    public List<MonitorView> MonitorViews { get; set; }

    public Dictionary<int, List<Resource>> ChangedResourcesByMonitorView { get; set; }
}
