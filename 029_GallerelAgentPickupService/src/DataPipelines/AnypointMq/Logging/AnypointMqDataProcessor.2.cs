/*
 * Turns Anypoint MQ log messages into payload strings for the shared log-processing base class. It
 * also supplies that base class with the AnypointMq configurations keyed by id. Its HandledType
 * matches the error handler's, which pairs the two for the same source.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging;

public class AnypointMqDataProcessor : LogDataProcessorBase<AnypointMqConfiguration>
{
    public AnypointMqDataProcessor(
                        ILogger<AnypointMqDataProcessor> logger,
                        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
                        ILogDatabaseService logDatabaseService,
                        ILogApiService logApiService,
                        LogEventValidationService logEventValidationService,
                        HandlerFactory handlerFactory)
                        : base(logger, agentSettingsModelOptionsMonitor, logDatabaseService, logApiService, logEventValidationService, handlerFactory)
    {
        logger.LogDebug("AnypointMqDataProcessor initialized");
    }

    public override SourceType HandledType => SourceType.AnypointMq;

    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Extracting payload from AnypointMq message");
        // The body is already in memory, so it is wrapped in a completed task and nothing is
        // awaited.
        return Task.FromResult(message.AnypointMqMessageType.Body);
    }

    protected override Dictionary<Guid, AnypointMqConfiguration> GetConfigurationDictionary(Gallerel.Agent.PickupService.Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for AnypointMq with {Count} configurations", loggingConfiguration.AnypointMQs.Count);
        // ToDictionary throws an ArgumentException if two configurations share a ConfigurationId,
        // unlike the handler's indexer, which keeps the later one.
        return loggingConfiguration.AnypointMQs.ToDictionary(x => x.ConfigurationId);
    }
}
