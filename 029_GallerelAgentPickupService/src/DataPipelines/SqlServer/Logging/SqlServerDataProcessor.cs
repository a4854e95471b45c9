/*
 * Connects SQL Server log messages to the shared log-processing base class. It declares that it
 * handles messages of type Sql, gives the base every SQL Server configuration keyed by its
 * ConfigurationId, and returns the raw JSON text carried by each message as the payload.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging;

public class SqlServerDataProcessor : LogDataProcessorBase<SqlServerConfiguration>
{
    public SqlServerDataProcessor(ILogger<SqlServerDataProcessor> logger,
        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService,
        LogEventValidationService logEventValidationService,
        HandlerFactory handlerFactory)
        : base(logger, agentSettingsModelOptionsMonitor, logDatabaseService, logApiService,
            logEventValidationService, handlerFactory)
    {
        logger.LogDebug("SqlServerDataProcessor initialized");
    }

    public override SourceType HandledType => SourceType.Sql;

    protected override Dictionary<Guid, SqlServerConfiguration>
        GetConfigurationDictionary(Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for SqlServer with {Count} configurations",
            loggingConfiguration.SqlServers.Count);
        // Disabled configurations are included too, because nothing filters on Enabled here. Two
        // entries with the same ConfigurationId make ToDictionary throw an ArgumentException.
        return loggingConfiguration.SqlServers.ToDictionary(c => c.ConfigurationId);
    }

    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Extracting payload from SqlServer message");
        // Sql messages from SqlServerDataCollector always have SqlServerType set. A message
        // without it would throw a NullReferenceException here rather than return an empty
        // payload.
        return Task.FromResult(message.SqlServerType!.LogEventJson);
    }
}
