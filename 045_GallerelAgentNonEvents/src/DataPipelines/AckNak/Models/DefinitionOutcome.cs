using Gallerel.Libraries.Agent.Dtos.Monitoring;

using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
///     One definition's outcome within an <see cref="InstanceOutcome"/>: its
///     matched events, its Findings and, once an event matched, its
///     <see cref="Reference"/>.
/// </summary>
internal sealed class DefinitionOutcome
{
    /// <summary>
    ///     The expected event definition the outcome carries.
    /// </summary>
    public required ExpectedEvent Definition { get; init; }

    /// <summary>
    ///     The definition index the outcome is reported under.
    /// </summary>
    public int Index { get; init; }

    /// <summary>
    ///     The reference time the following definitions are measured against.
    /// </summary>
    public DateTimeOffset? Reference { get; set; }

    /// <summary>
    ///     The number of missing predecessors.
    /// </summary>
    public int MissingPredecessors { get; set; }

    /// <summary>
    ///     The time span the <see cref="MissingPredecessors"/> cover.
    /// </summary>
    public TimeSpan MissingPredecessorSpan { get; set; }

    /// <summary>
    ///     The worst status across the Findings.
    /// </summary>
    public ResourceStatusCodeDto Status
        => SegmentOutcome.Worst(Findings.Select(f => f.Status));

    /// <summary>
    ///     The matching events.
    /// </summary>
    public List<AckNakCorrelationEvent> Matched { get; } = new();

    /// <summary>
    ///     The Findings reported against the definition.
    /// </summary>
    public List<SegmentFinding> Findings { get; } = new();

    /// <summary>
    ///     Findings held back while waiting; they do not feed
    ///     <see cref="Status"/>.
    /// </summary>
    public List<SegmentFinding> Waiting { get; } = new();
}
