using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging;

/// <summary>
/// Logging data processor that handles Azure Service Bus queues and transforms messages into log events.
/// Manages the configuration mapping for Service Bus queues and provides message payload extraction.
/// </summary>
public class ServiceBusQueueDataProcessor : LogDataProcessorBase<ServiceBusQueueConfiguration>
{

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceBusQueueDataProcessor"/> class.
    /// </summary>
    /// <param name="logger">Logger instance for diagnostic and error logging.</param>
    /// <param name="httpClientFactory">HTTP client factory (currently unused).</param>
    /// <param name="agentSettingsModelOptionsMonitor">Monitor containing agent configuration settings.</param>
    /// <param name="logDatabaseService">Service for creating log database entries.</param>
    /// <param name="logApiService">Service for sending log events to the log API.</param>
    /// <param name="logEventValidationService">Service for validating log event data.</param>
    /// <param name="handlerFactory">Factory for message handlers.</param>
    public ServiceBusQueueDataProcessor(ILogger<ServiceBusQueueDataProcessor> logger,
        IHttpClientFactory httpClientFactory,
        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService, LogEventValidationService logEventValidationService,
        HandlerFactory handlerFactory) : base(logger, agentSettingsModelOptionsMonitor, logDatabaseService, logApiService, logEventValidationService, handlerFactory) => logger.LogDebug("ServiceBusQueueDataProcessor initialized");

    /// <summary>
    /// Gets the source type that this processor handles.
    /// </summary>
    public override SourceType HandledType => SourceType.ServiceBusQueue;

    /// <summary>
    /// Configurations are keyed by ConfigurationId. An empty ServiceBusQueues list yields an empty
    /// dictionary.
    /// </summary>
    protected override Dictionary<Guid, ServiceBusQueueConfiguration> GetConfigurationDictionary(Gallerel.Agent.PickupService.Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for ServiceBus with {Count} configurations", loggingConfiguration.ServiceBusQueues.Count);
        // ToDictionary throws ArgumentException when two queue configurations share a
        // ConfigurationId, so IDs must be unique within ServiceBusQueues.
        return loggingConfiguration.ServiceBusQueues.ToDictionary(c => c.ConfigurationId);
    }

    /// <summary>
    /// Extracts the message payload from Service Bus message structure.
    /// </summary>
    /// <param name="message">The message containing the Service Bus log entry.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>The message payload as a string.</returns>
    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Extracting payload from ServiceBus message");

        // The body is passed on unchanged. No decoding or validation happens in this step.
        var body = message.ServiceBusQueueMessageType.Body;
        // The work is synchronous, so the body is wrapped in a completed task and the cancellation
        // token is never checked.
        return Task.FromResult(body);
    }

}
