namespace Gallerel.Libraries.Agent.Dtos.Logging;

/// <summary>
/// Represents the direction of a processor incoming, outgoing or unknown.
/// </summary>
public enum LogEventEndPointDirectionDto
{

    /// <summary>
    /// UnknownInitial
    /// </summary>
    None = -2,

    /// <summary>
    /// Unknown
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// Receive
    /// </summary>
    Receive = 0,

    /// <summary>
    /// Send
    /// </summary>
    Send = 1,

    /// <summary>
    /// TwoWayReceive
    /// </summary>
    TwoWayReceive = 0xA,

    /// <summary>
    /// TwoWaySend
    /// </summary>
    TwoWaySend = 0xB

}
