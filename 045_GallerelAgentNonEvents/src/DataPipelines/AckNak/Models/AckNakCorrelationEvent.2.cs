namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
/// One matching log of a correlation group (ADR-087): a short view carrying just what the
/// Acknowledgement/Negative Acknowledgement monitor evaluates - when, on which endpoint, and which
/// message type. The message type name is resolved once, at the agent projection seam, so every
/// consumer shows the identical value (ADR-078).
/// </summary>
public sealed class AckNakCorrelationEvent
{
    /// <summary>When the log itself was created (UTC).</summary>
    public DateTimeOffset LogDateTime { get; init; }

    /// <summary>The logging endpoint's id.</summary>
    public int EndpointId { get; init; }

    /// <summary>The log's message type name, resolved once at the projection seam (ADR-076).
    /// Null when none could be resolved.</summary>
    public string? MessageTypeName { get; init; }
}
