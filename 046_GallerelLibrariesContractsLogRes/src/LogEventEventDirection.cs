namespace Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// Enum describing BizTalk Event Direction
/// </summary>
[Flags]
public enum LogEventEventDirection
{
    /// <summary>
    /// Directions not used
    /// </summary>
    Default = 0,

    /// <summary>
    /// The incoming.
    /// </summary>
    Incoming = 1 << 0,

    /// <summary>
    /// The outgoing.
    /// </summary>
    Outgoing = 1 << 1,

    /// <summary>
    /// The request.
    /// </summary>
    Request = 1 << 2,

    /// <summary>
    /// The response.
    /// </summary>
    Response = 1 << 3,

    /// <summary>
    /// The incoming request.
    /// </summary>
    IncomingRequest = Incoming | Request,

    /// <summary>
    /// The outgoing request.
    /// </summary>
    OutgoingRequest = Outgoing | Request,

    /// <summary>
    /// The incoming response.
    /// </summary>
    IncomingResponse = Incoming | Response,

    /// <summary>
    /// The outgoing response.
    /// </summary>
    OutgoingResponse = Outgoing | Response,

    /// <summary>
    /// THe external message
    /// </summary>
    External = 1 << 4,

    /// <summary>
    /// The external incoming.
    /// </summary>
    ExternalIncoming = External | Incoming,

    /// <summary>
    /// The external incoming request.
    /// </summary>
    ExternalIncomingRequest = External | Incoming | Request,

    /// <summary>
    /// The external incoming response.
    /// </summary>
    ExternalIncomingResponse = External | Incoming | Response,

    /// <summary>
    /// The external outgoing.
    /// </summary>
    ExternalOutgoing = External | Outgoing,

    /// <summary>
    /// The external outgoing request.
    /// </summary>
    ExternalOutgoingRequest = External | Outgoing | Request,

    /// <summary>
    /// The external outgoing response.
    /// </summary>
    ExternalOutgoingResponse = External | Outgoing | Response,

    /// <summary>
    /// The internal message.
    /// </summary>
    Internal = 1 << 5,

    /// <summary>
    /// The internal incoming.
    /// </summary>
    InternalIncoming = Internal | Incoming,

    /// <summary>
    /// The internal outgoing.
    /// </summary>
    InternalOutgoing = Internal | Outgoing,

    /// <summary>
    /// The process
    /// </summary>
    Process = 1 << 6,

    /// <summary>
    /// The process incoming
    /// </summary>
    ProcessIncoming = Process | Incoming,

    /// <summary>
    /// The process outgoing
    /// </summary>
    ProcessOutgoing = Process | Outgoing,

    /// <summary>
    /// Every direction and endpoint type bit above (a mask).
    /// </summary>
    EndpointTypeInformation = Incoming | Outgoing | Request | Response | External | Internal | Process,

    // the IBM Integration Bus event directions (091)
    Unknown = Default,
    Input = Incoming,
    Output = Outgoing,
}
