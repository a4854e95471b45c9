namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents RabbitMQ HTTP transport metadata.
/// </summary>
/// <param name="Endpoint">The effective RabbitMQ HTTP endpoint.</param>
/// <param name="StatusCode">The HTTP status code of the last management API response in the latest polling cycle.</param>
/// <param name="ETag">The optional ETag returned by RabbitMQ.</param>
/// <param name="ResponseHeaders">The full set of HTTP response headers returned by the last management API response.</param>
public sealed record RabbitMqHttpSnapshot(
    Uri Endpoint,
    System.Net.HttpStatusCode? StatusCode,
    string? ETag = null,
    System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>>? ResponseHeaders = null);
