using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging;

/// <summary>
/// Represents a processor for handling log messages from ActiveMQ.
/// </summary>
public class ActiveMqLogDataProcessor : LogDataProcessorBase<ActiveMqConfiguration>
{
    readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveMqLogDataProcessor"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="httpClientFactory">The HTTP client factory.</param>
    /// <param name="agentSettingsModelOptionsMonitor">The agent settings model options monitor.</param>
    /// <param name="logDatabaseService">The log database service.</param>
    /// <param name="logApiService">The log API service.</param>
    /// <param name="logEventValidationService">The log event validation service.</param>
    /// <param name="handlerFactory">The handler factory.</param>
    public ActiveMqLogDataProcessor(
        ILogger<ActiveMqLogDataProcessor> logger,
        IHttpClientFactory httpClientFactory,
        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService,
        LogEventValidationService logEventValidationService,
        HandlerFactory handlerFactory)
        : base(logger, agentSettingsModelOptionsMonitor, logDatabaseService, logApiService, logEventValidationService, handlerFactory)
    {
        _httpClientFactory = httpClientFactory;
        _logger.LogDebug("ActiveMqLogDataProcessor initialized");
    }

    public override SourceType HandledType => SourceType.ActiveMq;

    /// <summary>
    /// Gets the source-specific configuration dictionary from the logging configuration.
    /// </summary>
    /// <param name="loggingConfiguration">The complete logging configuration.</param>
    /// <returns>Dictionary of configurations keyed by ConfigurationId.</returns>
    protected override Dictionary<Guid, ActiveMqConfiguration> GetConfigurationDictionary(Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for ActiveMQ with {Count} configurations",
            loggingConfiguration.ActiveMQs.Count);
        // ToDictionary throws if two entries share a ConfigurationId. Disabled entries are
        // included as well.
        return loggingConfiguration.ActiveMQs.ToDictionary(c => c.ConfigurationId);
    }

    /// <summary>
    /// Extracts the payload from the log message for validation.
    /// </summary>
    /// <param name="message">The log message.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The extracted payload.</returns>
    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Extracting payload from ActiveMQ message");
        // No I/O is needed because the collector already copied the text body into the message.
        return Task.FromResult(message.ActiveMqMessageType.Body);
    }
}
