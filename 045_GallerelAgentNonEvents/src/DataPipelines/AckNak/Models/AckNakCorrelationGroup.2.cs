namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
/// One correlation group of the Acknowledgement/Negative Acknowledgement monitor (ADR-087):
/// the group's correlation-key values plus its neutral result set.
/// </summary>
public sealed class AckNakCorrelationGroup
{
    /// <summary>The correlation-key values (one per key name, documented order).</summary>
    public IReadOnlyList<string> Values { get; init; } = Array.Empty<string>();

    /// <summary>The group's matching logs (ADR-087).</summary>
    public IReadOnlyList<AckNakCorrelationEvent> Events { get; init; } = Array.Empty<AckNakCorrelationEvent>();

    /// <summary>How many logs the group returned (ADR-087).</summary>
    public long EventCount { get; init; }

    /// <summary>The earliest log time in the group; null when the group has no logs.</summary>
    public DateTimeOffset? FirstLogDateTime { get; init; }

    /// <summary>The latest log time in the group; null when the group has no logs.</summary>
    public DateTimeOffset? LastLogDateTime { get; init; }
}
