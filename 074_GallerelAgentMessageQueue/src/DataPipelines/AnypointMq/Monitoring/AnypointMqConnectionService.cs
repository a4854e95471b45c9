using Gallerel.Agent.MessageQueue.CloudHub.Managers;
using Gallerel.Agent.MessageQueue.CloudHub.Model;
using Gallerel.Agent.MessageQueue.CloudHub.Shared;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Abstractions;
using Gallerel.Agent.MessageQueue.Exceptions;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring;

/// <summary>
/// Opens one Anypoint MQ connection per broker, with the broker's organization, environment,
/// region and credentials.
/// </summary>
public class AnypointMqConnectionFactory(IHttpClientFactory httpClientFactory) : IAnypointMqConnectionFactory
{
    public IAnypointMqConnectionService CreateConnectionManager(AnypointMqBroker broker)
    {
        var connection = new AnypointMqConnectionManager(broker.Username, broker.Password, broker.OrganizationId, broker.Environment,
            broker.EnvironmentId, broker.RegionId, httpClientFactory, broker.UseConnectedAppsAuth, broker.IsEuPanel);
        return new AnypointMqConnectionService(new AnypointMqManager(ref connection));
    }
}

/// <summary>
/// The broker calls the collector makes, over the Anypoint MQ admin and broker APIs; a failed call
/// (no answer, refused sign-in) comes back as <see cref="AnypointMqConnectionException"/>.
/// </summary>
public sealed class AnypointMqConnectionService(AnypointMqManager manager) : IAnypointMqConnectionService
{
    /// <summary>
    /// A sampled message stays locked this long and then returns to the queue.
    /// </summary>
    private const int SampleLockTtlMilliseconds = 10_000;

    public Task<List<AnypointMQQueueDetails>> GetAllQueues(CancellationToken cancellationToken = default)
        => Task.Run(() => Checked(manager.GetAllQueues(out var error), error), cancellationToken);

    public Task<List<AnypointMQStatsSimple>> GetQueueDepth(List<string> queueNames, CancellationToken cancellationToken = default)
        => Task.Run(() => Checked(manager.GetQueueDepth(queueNames, out var error), error), cancellationToken);

    /// <summary>
    /// The broker API hands out messages from the head of the queue only, so startIndex 0 is the one
    /// position it can serve.
    /// </summary>
    public Task<List<AnypointMQMessage>> GetMessagesWithLock(string queueName, int messageCount, int startIndex, CancellationToken cancellationToken = default)
        => Task.Run(() => Checked(manager.GetMessagesWithLock(queueName, messageCount, SampleLockTtlMilliseconds, out var error), error), cancellationToken);

    public void Dispose()
    {
    }

    private static T Checked<T>(T result, ApiResponse? error)
        => error == null ? result : throw new AnypointMqConnectionException(error.Exception?.Message ?? $"Anypoint MQ answered {error.StatusCode}", error.Exception);
}
