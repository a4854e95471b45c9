namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// All events that resolved to the same match key, with the round-trip
/// timeline between them.
/// </summary>
public class SegmentsReportGroup
{
    /// <summary>The match key value identifying the group.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>CSS icon class for the group's status.</summary>
    public string StatusIcon { get; set; } = string.Empty;

    /// <summary>Status word for the group.</summary>
    public string StatusText { get; set; } = string.Empty;

    /// <summary>The segments that resolved to this key.</summary>
    public List<SegmentsReportSegment> Segments { get; set; } = [];

    /// <summary>The round trip, entry by entry.</summary>
    public List<SegmentsReportTimelineRow> Timeline { get; set; } = [];
}
