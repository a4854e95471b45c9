using Gallerel.Libraries.Agent.Dtos.Monitoring;

using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
///     One matching segment's outcome within a segmented evaluation: its
///     definition, expected events, named <see cref="Instances"/> and
///     segment-scope Findings.
/// </summary>
internal sealed class SegmentOutcome
{
    /// <summary>The segment definition the outcome carries.</summary>
    public required MatchingSegment Definition { get; init; }

    /// <summary>The segment's index.</summary>
    public int Index { get; init; }

    /// <summary>The name the segment is reported under.</summary>
    public required string Name { get; init; }

    /// <summary>The segment's reference time, if any.</summary>
    public DateTimeOffset? Reference { get; set; }

    /// <summary>
    ///     The worst status across the Findings and the segment's instances, or
    ///     the default status when there are none.
    /// </summary>
    public ResourceStatusCodeDto Status =>
        Worst([
            .. Findings.Select(f => f.Status),
            .. Instances.Select(i => i.Status)
        ]);

    /// <summary>
    ///     The worst of <paramref name="statuses"/>, or the default status when
    ///     there are none.
    /// </summary>
    internal static ResourceStatusCodeDto Worst(IEnumerable<ResourceStatusCodeDto> statuses) =>
        statuses.DefaultIfEmpty().Max();

    /// <summary>The segment's expected events.</summary>
    public IReadOnlyList<ExpectedEvent> Events { get; init; } = [];

    /// <summary>The segment's instances.</summary>
    public List<InstanceOutcome> Instances { get; } = new();

    /// <summary>The segment-scope Findings.</summary>
    public List<SegmentFinding> Findings { get; } = new();

    /// <summary>
    ///     Findings held back while waiting; they do not feed
    ///     <see cref="Status"/>.
    /// </summary>
    public List<SegmentFinding> Waiting { get; } = new();
}
