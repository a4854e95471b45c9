namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// The two ways a configured view draws its verdict from the log. The duration
/// statistics are keyed by family as well as view name.
/// </summary>
public enum MonitorFamily
{
    /// <summary>
    /// The non-windowed acceptance path.
    /// </summary>
    NonEvent,

    /// <summary>
    /// An acknowledgement round trip, assembled by the ACK/NAK evaluator.
    /// </summary>
    AckNak,
}
