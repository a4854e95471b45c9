/*
 * Turns PostgreSQL log messages into payloads for the shared log processing in
 * LogDataProcessorBase. It supplies the configurations keyed by ConfigurationId and uses the raw
 * event JSON, as read by the collector, as each message's payload.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging;

public class PostgreSqlServerDataProcessor : LogDataProcessorBase<PostgreSqlConfiguration>
{
    public PostgreSqlServerDataProcessor(
        ILogger<PostgreSqlServerDataProcessor> logger,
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
        logger.LogDebug("PostgreSqlServerDataProcessor initialized");
    }

    public override SourceType HandledType => SourceType.PostgreSql;

    /// <summary>
    /// Includes disabled configurations as well. ToDictionary throws if two entries share a
    /// ConfigurationId.
    /// </summary>
    protected override Dictionary<Guid, PostgreSqlConfiguration> GetConfigurationDictionary(
        Settings.Logging loggingConfiguration)
    {
        this._logger.LogDebug("Getting configuration dictionary for PostgreSql with {Count} configurations",
            loggingConfiguration.PostgreSqlServers.Count);

        return loggingConfiguration.PostgreSqlServers.ToDictionary(c => c.ConfigurationId);
    }

    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        this._logger.LogDebug("Extracting payload from PostgreSql message");

        // The JSON is passed through as read from the database, with no parsing here.
        return Task.FromResult(message.PostgreSqlServerMessageType.LogEventJson);
    }
}
