/*
 * Display row for a monitor view attached to a queued alarm: id, name, and its status code with a
 * denormalized status name.
 */
namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class QueuedAlarmMonitorView
{
    public int? MonitorViewId { get; set; }

    public string Name { get; set; }

    public int? StatusCode { get; set; }

    /// <summary>
    /// Denormalized StatusName of Monitor View 
    /// </summary>
    public string StatusName { get; set; }
}
