using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

#nullable enable

namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging;

/// <summary>
/// Orchestrates processing for AMQP log sources.
/// Inherits from base orchestrator - only overrides source-specific configuration logic.
/// </summary>
public class AmqpLogDataProcessor : LogDataProcessorBase<AMQPConfiguration>
{
    /// <summary>
    /// httpClientFactory is accepted but not passed to the base class.
    /// </summary>
    public AmqpLogDataProcessor(
        ILogger<AmqpLogDataProcessor> logger,
        IHttpClientFactory httpClientFactory,
        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService,
        LogEventValidationService logEventValidationService,
        HandlerFactory handlerFactory)
        : base(
            logger,
            agentSettingsModelOptionsMonitor,
            logDatabaseService,
            logApiService,
            logEventValidationService,
            handlerFactory)
    {
        _logger.LogDebug("AmqpLogDataProcessor initialized");
    }

    public override SourceType HandledType => SourceType.Amqp;

    /// <summary>
    /// Returns the configuration dictionary for AMQP log source configurations.
    /// Only this method contains configuration-specific logic.
    /// </summary>
    protected override Dictionary<Guid, AMQPConfiguration> GetConfigurationDictionary(Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for AMQP with {Count} configurations", loggingConfiguration.Amqps.Count);
        return loggingConfiguration.Amqps.ToDictionary(c => c.ConfigurationId);
    }

    /// <summary>
    /// Extracts payload from AMQP message - simply returns the message body as-is.
    /// </summary>
    protected override Task<string?> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Extracting payload from AMQP message");
        // Use synchronous implementation for AMQP
        return Task.FromResult<string?>(message.AmqpMessageType.MessageBody);
    }
}
