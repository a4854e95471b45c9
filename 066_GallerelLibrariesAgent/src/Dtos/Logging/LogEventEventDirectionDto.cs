namespace Gallerel.Libraries.Agent.Dtos.Logging;

/// <summary>
/// Represents the Source of the log event, internal, external processing, Request or Response or processor incoming, outgoing or unknown.
/// </summary>
[Flags]
public enum LogEventEventDirectionDto
{
    /// <summary>
    /// Default
    /// </summary>
    Default = 0,

    /// <summary>
    /// Incoming
    /// </summary>
    Incoming = (1 << 0),

    /// <summary>
    /// Outgoing
    /// </summary>
    Outgoing = (1 << 1),

    /// <summary>
    /// Request
    /// </summary>
    Request = (1 << 2),

    /// <summary>
    /// Response
    /// </summary>
    Response = (1 << 3),

    /// <summary>
    /// Incoming Request
    /// </summary>
    IncomingRequest = Incoming | Request,

    /// <summary>
    /// Outgoing Request
    /// </summary>
    OutgoingRequest = Outgoing | Request,

    /// <summary>
    /// Incoming Response
    /// </summary>
    IncomingResponse = Incoming | Response,

    /// <summary>
    /// Outgoing Response
    /// </summary>
    OutgoingResponse = Outgoing | Response,

    /// <summary>
    /// External Server
    /// </summary>
    External = (1 << 4),

    /// <summary>
    /// External Server incoming
    /// </summary>
    ExternalIncoming = External | Incoming,

    /// <summary>
    /// External Server incoming request
    /// </summary>
    ExternalIncomingRequest = ExternalIncoming | Request,

    /// <summary>
    /// External Server incoming response
    /// </summary>
    ExternalIncomingResponse = External | Incoming | Response,

    /// <summary>
    /// External Server outgoing
    /// </summary>
    ExternalOutgoing = External | Outgoing,

    /// <summary>
    /// External Server outgoing request
    /// </summary>
    ExternalOutgoingRequest = ExternalOutgoing | Request,

    /// <summary>
    /// External Server outgoing response
    /// </summary>
    ExternalOutgoingResponse = External | Outgoing | Response,


    /// <summary>
    /// Internal Server
    /// </summary>
    Internal = (1 << 5),

    /// <summary>
    /// Internal Server incoming
    /// </summary>
    InternalIncoming = Internal | Incoming,

    /// <summary>
    /// Internal Server outgoing
    /// </summary>
    InternalOutgoing = Internal | Outgoing,




    /// <summary>
    /// Process Processing
    /// </summary>
    Process = (1 << 6),

    /// <summary>
    /// Process incoming
    /// </summary>
    ProcessIncoming = Process | Incoming,

    /// <summary>
    /// Process outgoing
    /// </summary>
    ProcessOutgoing = Process | Outgoing
}
