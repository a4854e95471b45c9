namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// Describes the type of view being configured.
/// </summary>
public enum ViewType
{
    /// <summary>
    /// Non-event view type.
    /// </summary>
    NonEvent,

    /// <summary>
    /// ACK/NAK view type.
    /// </summary>
    AckNak
}
