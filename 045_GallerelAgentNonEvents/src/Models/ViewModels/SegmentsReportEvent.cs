namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// One segment event in the flow, with its criteria and verdict.
/// </summary>
public class SegmentsReportEvent
{
    /// <summary>Event type plus endpoint id and body search field, when those apply.</summary>
    public string Definition { get; set; } = string.Empty;

    /// <summary>Warning and error thresholds configured on the event.</summary>
    public string Thresholds { get; set; } = string.Empty;

    /// <summary>CSS icon class for the event's status.</summary>
    public string StatusIcon { get; set; } = string.Empty;

    /// <summary>Status word: OK, Warning or Error.</summary>
    public string Verdict { get; set; } = string.Empty;

    /// <summary>The criteria evaluations, or a line saying nothing matched.</summary>
    public List<SegmentsReportMatch> Matches { get; set; } = [];
}
