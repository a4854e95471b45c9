namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

/// <summary>
/// Public Status Codes
/// </summary>
public enum ResourceStatusCodeDto
{
    /// <summary>
    /// OK
    /// </summary>
    OK = 0,

    /// <summary>
    /// Warning
    /// </summary>
    WARNING = 1,

    /// <summary>
    /// Error
    /// </summary>
    ERROR = 2,

    /// <summary>
    /// Unavailable
    /// </summary>
    UNAVAILABLE = 3,

    // The same codes as the agents spell them.
    Ok = OK,
    Warning = WARNING,
    Error = ERROR,
    Unavailable = UNAVAILABLE,
    Healthy = OK,
    Critical = ERROR,
    STATUS_OK = OK,
    STATUS_WARNING = WARNING,
    STATUS_ERROR = ERROR,
    STATUS_UNAVAILABLE = UNAVAILABLE,
    Safe = OK,
    Operational = OK,
    CriticalError = ERROR,
    ExecutionError = ERROR,
    UnreachableNetworkError = UNAVAILABLE,
    Normal = OK,
    Success = OK,
    Green = OK,
    Yellow = WARNING,
    Red = ERROR,
    Pink = UNAVAILABLE,
    UnableToConnect = UNAVAILABLE,
    UNKNOWN = UNAVAILABLE,
    Degraded = UNAVAILABLE,
    Timeout = UNAVAILABLE,
    Unknown = UNAVAILABLE,
    INFO = OK,
    PROCESS_OK = OK,
    PROCESS_WARNING = WARNING,
    PROCESS_ERROR = ERROR,
    FAIL = ERROR,
    Failure = ERROR,
    NOT_OK = ERROR
}
