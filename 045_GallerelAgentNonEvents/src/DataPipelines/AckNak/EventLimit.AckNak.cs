using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
///     Bounds one group's evaluation: <paramref name="Maximum"/> caps the
///     number of events, while an unbounded event is identified by the segment
///     it belongs to and its definition.
/// </summary>
/// <param name="UnboundedSegment">
///     The segment holding the unbounded event, if any.
/// </param>
internal readonly record struct EventLimit(
    long? Maximum,
    int? UnboundedSegment,
    ExpectedEvent? UnboundedEvent);
