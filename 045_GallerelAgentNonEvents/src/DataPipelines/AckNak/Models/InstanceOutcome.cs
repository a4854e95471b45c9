using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
///     One instance of an expected events segment within its
///     <see cref="SegmentOutcome"/>, carrying its definitions' outcomes.
/// </summary>
internal sealed class InstanceOutcome
{
    /// <summary>The instance number.</summary>
    public int Number { get; init; }

    /// <summary>The time the instance opened.</summary>
    public DateTimeOffset Opened { get; init; }

    /// <summary>
    ///     The worst status across the definitions.
    /// </summary>
    public ResourceStatusCodeDto Status
        => SegmentOutcome.Worst(Definitions.Select(d => d.Status));

    /// <summary>
    ///     The instance's definition outcomes.
    /// </summary>
    public List<DefinitionOutcome> Definitions { get; } = new();
}
