namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
///     The kind of a <see cref="SegmentFinding"/>.
/// </summary>
internal enum SegmentFindingKind
{
    /// <summary>More events than allowed.</summary>
    TooManyEvents,

    /// <summary>Fewer instances than expected.</summary>
    TooFewInstances,

    /// <summary>More instances than allowed.</summary>
    TooManyInstances,

    /// <summary>The first event arrived late.</summary>
    LateStart,

    /// <summary>An expected event is missing.</summary>
    Missing,

    /// <summary>An event arrived late.</summary>
    Late,

    /// <summary>Fewer occurrences than expected.</summary>
    TooFewOccurrences,

    /// <summary>More occurrences than allowed.</summary>
    TooManyOccurrences,
}
