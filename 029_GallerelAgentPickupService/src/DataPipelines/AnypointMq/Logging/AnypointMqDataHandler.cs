/*
 * Deals with the outcome of processing an Anypoint MQ log message. Acknowledging does nothing. A
 * failed message has its body re-sent through the injected HTTP client to the dead-letter queue
 * named on the message, and the message's organization, region and EU flag decide where that
 * request goes. A settings-change callback keeps a dictionary of the configured queues, keyed by
 * configuration id.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Interfaces;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging;

public class AnypointMqDataHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly Dictionary<Guid, Models.AnypointMqConfiguration> _configs = [];

    private readonly IAnypointMqHttpClient _mq;
    private readonly ILogger<AnypointMqDataHandler> _logger;

    public AnypointMqDataHandler(
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        IAnypointMqHttpClient mq,
        ILogger<AnypointMqDataHandler> logger)
    {
        _mq = mq;
        _logger = logger;
        _logger.LogDebug("AnypointMqDataHandler initialized");

        // Runs on each settings reload, not at construction. The dictionary is cleared first so
        // that configurations removed from settings do not linger.
        optionsMonitor.OnChange(updatedConfig =>
        {
            _logger.LogDebug("Configuration change detected, updating {ConfigCount} AnypointMQ configs",
                updatedConfig.Logging.AnypointMQs.Count);
            _configs.Clear();
            foreach (Models.AnypointMqConfiguration config in updatedConfig.Logging.AnypointMQs)
            {
                // Indexer assignment is used rather than Add, so a repeated ConfigurationId keeps
                // the last entry instead of throwing.
                _configs[config.ConfigurationId] = config;
            }
        });
    }

    public SourceType HandledType => SourceType.AnypointMq;

    /// <summary>
    /// Returns an already completed task; the message id is read only for the log line.
    /// </summary>
    public Task HandleAckAsync(LogUnionType msg, CancellationToken ct)
    {
        _logger.LogDebug("HandleAckAsync called for AnypointMQ message {MessageId} (no-op, already acked at source)",
            msg.AnypointMqMessageType.MessageId);
        return Task.CompletedTask;
    }

    public async Task HandleErrorAsync(LogUnionType msg, string error, CancellationToken ct)
    {
        _logger.LogDebug("Handling error for AnypointMQ message {MessageId}: {Error}",
            msg.AnypointMqMessageType.MessageId, error);

        _logger.LogWarning("DLQing MQ message {Id} due to {Err}", msg.AnypointMqMessageType.MessageId, error);
        // The target queue comes from the message itself, not from the dictionary. A failed or
        // non-success send throws out of this method, because nothing here catches it.
        await _mq.SendToDlqAsync(msg.AnypointMqMessageType.Dlq!,
                                 msg.AnypointMqMessageType.Body,
                                 msg.AnypointMqMessageType.OrganizationId,
                                 msg.AnypointMqMessageType.RegionID,
                                 msg.AnypointMqMessageType.IsEuPanel,
                                 ct);

        _logger.LogDebug("Successfully sent message {MessageId} to DLQ",
            msg.AnypointMqMessageType.MessageId);
    }
}
