/*
 * Sends Anypoint MQ messages that failed processing to their dead-letter queue, and treats
 * acknowledgement as a no-op. It keeps a per-configuration map that is rebuilt from settings on
 * every change. Failures go through the injected HTTP client, and the message itself carries the
 * queue, organization, region and EU flag the send uses.
 */
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Interfaces;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging
{
    public class AnypointMqDataHandler : IErrorHandler, ILogAcknowledgementHandler
    {
        private readonly IAnypointMqHttpClient _mq;
        private readonly ILogger<AnypointMqDataHandler> _logger;

        /// <summary>
        /// Starts empty and is filled only by the change callback below, because the constructor
        /// does not seed it from the monitor's current value.
        /// </summary>
        private readonly Dictionary<Guid, AnypointMqConfiguration> _configs = new();

        public AnypointMqDataHandler(IOptionsMonitor<AgentSettingsModel> optionsMonitor, IAnypointMqHttpClient mq, ILogger<AnypointMqDataHandler> logger)
        {
            _mq = mq;
            _logger = logger;
            _logger.LogDebug("AnypointMqDataHandler initialized");

            optionsMonitor.OnChange(updatedConfig =>
            {
                _logger.LogDebug("Configuration change detected, updating {ConfigCount} AnypointMQ configs", updatedConfig.Logging.AnypointMQs.Count);
                // Cleared before refilling, so configurations removed from settings disappear;
                // with the indexer, a duplicate ConfigurationId keeps the later entry instead of
                // throwing.
                _configs.Clear();
                foreach (var config in updatedConfig.Logging.AnypointMQs)
                {
                    _configs[config.ConfigurationId] = config;
                }
            });
        }

        public SourceType HandledType => SourceType.AnypointMq;

        public Task HandleAckAsync(LogUnionType msg, CancellationToken ct)
        {
            // Returns a completed task without contacting the queue.
            _logger.LogDebug("HandleAckAsync called for AnypointMQ message {MessageId} (no-op, already acked at source)", msg.AnypointMqMessageType.MessageId);
            return Task.CompletedTask;
        }

        public async Task HandleErrorAsync(LogUnionType msg, string error, CancellationToken ct)
        {
            _logger.LogDebug("Handling error for AnypointMQ message {MessageId}: {Error}", msg.AnypointMqMessageType.MessageId, error);
            _logger.LogWarning("DLQing MQ message {Id} due to {Err}", msg.AnypointMqMessageType.MessageId, error);
            
            // If the HTTP call returns a non-success status, the exception propagates to the
            // caller and the success log below is skipped.
            await _mq.SendToDlqAsync(
                msg.AnypointMqMessageType.Dlq, 
                msg.AnypointMqMessageType.Body, 
                msg.AnypointMqMessageType.OrganizationId, 
                msg.AnypointMqMessageType.RegionID, 
                msg.AnypointMqMessageType.IsEuPanel, 
                ct);
                
            _logger.LogDebug("Successfully sent message {MessageId} to DLQ", msg.AnypointMqMessageType.MessageId);
        }
    }
}
