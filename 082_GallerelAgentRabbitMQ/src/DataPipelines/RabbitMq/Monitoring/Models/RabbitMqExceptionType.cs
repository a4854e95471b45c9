namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents RabbitMqExceptionType
/// </summary>
public enum RabbitMqExceptionType
{
    /// <summary>
    /// No exception, used when the operation was performed.
    /// </summary>
    None = 0,
    /// <summary>
    /// Represents a Timeout exception, that occur if the request takes longer to respond that the configured timeout value.
    /// </summary>
    Timeout = 1,
    /// <summary>
    /// Represents a Unauthorized exception, used when the broker responds with an error code 401.
    /// Simply means the password or username is wrong so we stop sending the request.
    /// </summary>
    Unauthorized = 2,
    /// <summary>
    /// Represents a ConnectionFailed exception, used when the request responds with an HttpRequestException and logs the exception message.
    /// </summary>
    ConnectionFailed = 3,
    /// <summary>
    /// Represents a ProtocolViolation exception, used when the request responds with an HttpRequestException and is related to certificates.
    /// </summary>
    ProtocolViolation = 4,
    /// <summary>
    /// Represents a OperationCancelled exception.
    /// </summary>
    OperationCancelled = 5,
    /// <summary>
    /// Represents a unexpected exception.
    /// </summary>
    Unexpected = 6,
}
