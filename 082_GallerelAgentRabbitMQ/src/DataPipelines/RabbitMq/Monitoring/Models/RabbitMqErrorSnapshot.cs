namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Captured RabbitMQ error: its type, message, optional detail and optional exception.
/// </summary>
public sealed record RabbitMqErrorSnapshot(
    RabbitMqExceptionType Type,
    string Message,
    string? Detail = null,
    Exception? Exception = null);
