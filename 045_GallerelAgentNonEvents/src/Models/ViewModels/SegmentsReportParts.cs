namespace Gallerel.Agent.NonEvents.Models.ViewModels;

// The parts of the segments report below a group (SegmentsReportGroup, SegmentsReportEvent): what
// the report builder and the preview scenarios fill in and the segments templates show.

/// <summary>
/// One canned preview scenario: a group evaluated at a fixed time.
/// </summary>
public class SegmentsReportScenario
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;

    public string EvaluatedAt { get; set; } = string.Empty;

    public SegmentsReportGroup Group { get; set; } = new();
}

/// <summary>
/// One segment card of a group, with its instances.
/// </summary>
public class SegmentsReportSegment
{
    public string Heading { get; set; } = string.Empty;

    public string Repeats { get; set; } = string.Empty;

    public string InstancesSummary { get; set; } = string.Empty;

    public string StatusIcon { get; set; } = string.Empty;

    public string StatusText { get; set; } = string.Empty;

    public List<SegmentsReportInstance> Instances { get; set; } = [];
}

/// <summary>
/// One instance of a segment, with the events of its definitions.
/// </summary>
public class SegmentsReportInstance
{
    public string Heading { get; set; } = string.Empty;

    public string Opened { get; set; } = string.Empty;

    public string OpenedUTC { get; set; } = string.Empty;

    public string StatusIcon { get; set; } = string.Empty;

    public string StatusText { get; set; } = string.Empty;

    public List<SegmentsReportEvent> Events { get; set; } = [];
}

/// <summary>
/// One log event matched by an event definition. The preview scenarios give a plain Time; the
/// report gives the event's log time, local and UTC.
/// </summary>
public class SegmentsReportMatch
{
    public string Time { get; set; } = string.Empty;

    public string LogDateTime { get; set; } = string.Empty;

    public string LogDateTimeUTC { get; set; } = string.Empty;

    public string StatusIcon { get; set; } = string.Empty;

    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// One row of a group's timeline: a logged event, or an expected one that was never logged
/// (Expected), or one logged before the Clear Time (Muted).
/// </summary>
public class SegmentsReportTimelineRow
{
    public string Time { get; set; } = string.Empty;

    public string LogDateTime { get; set; } = string.Empty;

    public string LogDateTimeUTC { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string ProcessingState { get; set; } = string.Empty;

    public string MatchedTo { get; set; } = string.Empty;

    public string StatusIcon { get; set; } = string.Empty;

    public string Note { get; set; } = string.Empty;

    public bool Expected { get; set; }

    public bool Muted { get; set; }
}
