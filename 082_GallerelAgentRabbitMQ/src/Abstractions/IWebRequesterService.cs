using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.Abstractions;

/// <summary>
/// Represents a service used for sending HTTP requests to RabbitMQ
/// </summary>
public interface IWebRequesterService
{
    /// <summary>
    /// Sends an HTTP Request to a RabbitMQ Server and returns data in a predefined class.
    /// </summary>
    /// <remarks>Can be used to get data related to a specific resource, inlc,Broker, Memory, Disk or Queue.</remarks>
    /// <param name="configuration">Represents a RabbitMQ Broker Resource.</param>
    /// <param name="cancellationToken">Used to cancel the outstanding task if needed.</param>
    /// <returns>Returns RabbitMqCollectedData that contains data returned from logic.</returns>
    public Task<RabbitMqCollectedData> ExecuteRequestAsync(RabbitMqBrokerSettings configuration, CancellationToken cancellationToken);
}
