using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
///     One segmented evaluation Finding: its severity, its
///     <see cref="SegmentFindingKind">kind</see>, its text and, optionally, a
///     deadline and the event it refers to.
/// </summary>
internal sealed record SegmentFinding(
    ResourceStatusCodeDto Status,
    SegmentFindingKind Kind,
    string Text,
    DateTimeOffset? Deadline = null,
    AckNakCorrelationEvent? Event = null);
