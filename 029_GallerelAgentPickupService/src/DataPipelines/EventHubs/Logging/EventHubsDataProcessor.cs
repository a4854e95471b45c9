using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging;

/// <summary>
/// Processes Azure EventHub data by transforming EventHub events into LogUnionType objects.
/// This processor handles EventHub-specific data conversion including partition information, sequence numbers, and enqueued timestamps.
/// </summary>
public class EventHubsDataProcessor : LogDataProcessorBase<EventHubsConfiguration>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EventHubsDataProcessor"/> class.
    /// </summary>
    /// <param name="logger">Logger instance for logging processor operations</param>
    /// <param name="httpClientFactory">Factory for creating HTTP clients for API operations</param>
    /// <param name="agentSettingsModelOptionsMonitor">Options monitor for accessing configuration settings</param>
    /// <param name="logDatabaseService">Database service for log operations</param>
    /// <param name="logApiService">API service for log operations</param>
    /// <param name="logEventValidationService">Service for log validations</param>
    /// <param name="handlerFactory">Factory for creating message handlers</param>
    public EventHubsDataProcessor(
        ILogger<EventHubsDataProcessor> logger,
        IHttpClientFactory httpClientFactory,
        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService,
        LogEventValidationService logEventValidationService,
        HandlerFactory handlerFactory)
        : base(logger, agentSettingsModelOptionsMonitor, logDatabaseService, logApiService, logEventValidationService, handlerFactory)
    {
        logger.LogDebug("EventHubsDataProcessor initialized");
    }

    /// <summary>
    /// Gets the source type that this processor handles.
    /// </summary>
    public override SourceType HandledType => SourceType.EventHub;

    /// <summary>
    /// Keys must match LogUnionType.SourceConfigId. A duplicate ConfigurationId makes ToDictionary
    /// throw.
    /// </summary>
    protected override Dictionary<Guid, EventHubsConfiguration> GetConfigurationDictionary(Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for EventHubs with {Count} configurations", loggingConfiguration.EventHubs.Count);
        return loggingConfiguration.EventHubs.ToDictionary(c => c.ConfigurationId);
    }

    /// <summary>
    /// Extracts the payload from an EventHub message asynchronously.
    /// For EventHub messages, the payload is taken from the Body property of the message.
    /// </summary>
    /// <param name="message">The EventHub message containing the payload</param>
    /// <param name="ct">Cancellation token to cancel the operation</param>
    /// <returns>The extracted payload as a string</returns>
    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken ct)
    {
        _logger.LogDebug("Extracting payload from EventHub message");
        // Body already holds the decoded text, so no I/O is needed. The result is returned as a
        // completed task and ct is not used.
        string payload = message.EventHubMessageType.Body;

        return Task.FromResult(payload);
    }
}
