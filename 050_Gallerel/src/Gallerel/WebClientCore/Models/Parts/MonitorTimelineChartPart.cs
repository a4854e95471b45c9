/*
 * Settings for a monitor timeline chart: the controller list, the customize button, the starting
 * collapse state and an id. All are empty or false by default.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class MonitorTimelineChartPart : BasePart
{
    public string ListOfTimelineControllers { get; set; } = "";

    public bool ShowCustomizeButton { get; set; }

    public bool StartCollapsed { get; set; }

    public string Id { get; set; } = "";
}
