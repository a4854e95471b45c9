/*
 * Adapts the shared log processor to Anypoint MQ messages. The payload handed on for processing is
 * the raw message body. The per-source configurations come from the AnypointMQs list of the
 * logging settings, keyed by configuration id, and the base class decides how both are used.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging;

/// <summary>
/// Data processor for AnypointMq integration.
/// </summary>
public class AnypointMqDataProcessor : LogDataProcessorBase<Models.AnypointMqConfiguration>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AnypointMqDataProcessor"/> class.
    /// </summary>
    public AnypointMqDataProcessor(
        ILogger<AnypointMqDataProcessor> logger,
        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService,
        Services.LogEventValidationService logEventValidationService,
        HandlerFactory handlerFactory)
        : base(logger, agentSettingsModelOptionsMonitor, logDatabaseService, logApiService, logEventValidationService, handlerFactory)
    {
        logger.LogDebug("AnypointMqDataProcessor initialized");
    }

    /// <inheritdoc/>
    public override SourceType HandledType => SourceType.AnypointMq;

    /// <inheritdoc/>
    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Extracting payload from AnypointMq message");
        // The body is returned as is, with no parsing or decoding, wrapped in an already completed
        // task.
        return Task.FromResult(message.AnypointMqMessageType.Body);
    }

    /// <inheritdoc/>
    protected override Dictionary<Guid, Models.AnypointMqConfiguration> GetConfigurationDictionary(Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for AnypointMq with {Count} configurations", loggingConfiguration.AnypointMQs.Count);
        // ToDictionary throws if two configurations share a ConfigurationId, unlike the data
        // handler's settings callback, which keeps the last one.
        return loggingConfiguration.AnypointMQs.ToDictionary(x => x.ConfigurationId);
    }
}
