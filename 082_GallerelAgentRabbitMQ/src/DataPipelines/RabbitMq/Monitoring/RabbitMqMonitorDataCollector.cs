/*
 * Each broker is polled at most once per effective interval, tracked by its ConfigurationId. One
 * management request yields one payload, which is written five times, once per RabbitMQ source
 * type. Reload clears all timestamps so every enabled broker is polled on the next call.
 * ResetLastProcessedTimeForConfiguration does the same for one broker.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.RabbitMQ.Abstractions;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring;

/// <summary>
/// Polls every enabled broker whose interval has passed and hands its snapshot to the broker,
/// node, queue, disk and memory processors. After the first pass each processor is told that the
/// initial collection is complete.
/// </summary>
public sealed class RabbitMqMonitorDataCollector(
    IWebRequesterService webRequesterService,
    IOptionsMonitor<AgentSettingsModel> settings,
    ILogger<RabbitMqMonitorDataCollector> logger) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Every polled broker produces one item per entry here, all sharing the same payload object.
    /// </summary>
    private static readonly SourceType[] RabbitMqSourceTypes =
        [SourceType.RabbitMqBroker, SourceType.RabbitMqNode, SourceType.RabbitMqQueue, SourceType.RabbitMqDisk, SourceType.RabbitMqMemory];

    /// <summary>
    /// A broker with no entry is due now; entries of removed brokers stay until Reload clears them.
    /// </summary>
    private readonly Dictionary<Guid, DateTime> _lastProcessedTime = [];
    private bool _initialCollectionComplete;

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var monitoring = settings.CurrentValue.Monitoring;
        var dataWritten = false;

        // With Monitoring null, no broker is polled, but the initial-collection markers are still
        // written below.
        foreach (var broker in monitoring?.Brokers.Where(b => b.Enabled) ?? [])
        {
            var interval = TimeSpan.FromSeconds(ResourceLifetimeHelper.GetEffectiveInterval(monitoring.IntervalInSeconds, broker.IntervalInSeconds));
            var startTime = DateTime.UtcNow;
            // With a 60 s interval, last poll 10:00:00 and now 10:00:30, 30 < 60 skips; at
            // 10:01:00 the gap is not less, so it polls.
            if (_lastProcessedTime.TryGetValue(broker.ConfigurationId, out var lastTime) && startTime - lastTime < interval)
            {
                continue;
            }

            // Stamped before the request, so a failed or slow call still counts as a poll.
            _lastProcessedTime[broker.ConfigurationId] = startTime;
            var collectedData = await webRequesterService.ExecuteRequestAsync(broker, stoppingToken).ConfigureAwait(false);
            // A failed request is only logged; its result still reaches the processors.
            if (collectedData.Error != null)
            {
                logger.LogWarning("RabbitMQ broker '{Broker}': {ErrorType} {Message}", broker.Name, collectedData.Error.Type, collectedData.Error.Message);
            }

            var payload = new RabbitMqMonitoringUnionType
            {
                ConfigurationId = broker.ConfigurationId,
                ApplicationName = broker.Name,
                BrokerName = broker.Name,
                PollInterval = interval,
                CollectedData = collectedData
            };

            foreach (var sourceType in RabbitMqSourceTypes)
            {
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = sourceType,
                    SourceConfigId = broker.ConfigurationId,
                    MonitoringRabbitMqType = payload,
                    ResourceUpdateInterval = interval,
                    TimeItTookToCreate = DateTime.UtcNow - startTime
                }, stoppingToken).ConfigureAwait(false);
            }

            dataWritten = true;
        }

        // Written once, after the first call, even when no broker was polled; these items carry no
        // configuration id.
        if (!_initialCollectionComplete)
        {
            foreach (var sourceType in RabbitMqSourceTypes)
            {
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = sourceType,
                    MonitoringRabbitMqType = new RabbitMqMonitoringUnionType { InitialCollectionComplete = true }
                }, stoppingToken).ConfigureAwait(false);
            }

            _initialCollectionComplete = true;
        }

        // False when every broker was skipped, even if the markers were just written.
        return dataWritten;
    }

    /// <summary>
    /// Changed settings (thresholds, brokers) are collected on the next tick.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _lastProcessedTime.Clear();

    public void ResetLastProcessedTimeForConfiguration(Guid Id) => _lastProcessedTime.Remove(Id);
}
