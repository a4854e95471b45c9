/*
 * Adapts the shared LogDataProcessorBase to AMQP messages: it claims the Amqp source type, exposes
 * AMQP configurations keyed by ConfigurationId, and takes the payload straight from the text body
 * that the collector stored on each message. It also overrides SettlesAfterStopRequested to return
 * true for the base class to read. No broker access happens here.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging;

/// <summary>
///     Data processor for AMQP log messages.
/// </summary>
public class AmqpLogDataProcessor : LogDataProcessorBase<AMQPConfiguration>
{
    /// <summary>
    ///     Constructor for AmqpLogDataProcessor.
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
        logger.LogDebug("AmqpLogDataProcessor initialized");
    }

    /// <summary>
    ///     AMQP Data processors handles this type.
    /// </summary>
    public override SourceType HandledType => SourceType.Amqp;

    /// <summary>
    ///     AMQP messages are settled after the stop of message handling has been requested.
    /// </summary>
    protected override bool SettlesAfterStopRequested => true;

    /// <summary>
    ///     Returns dict with Configuration id and Configuration.
    /// </summary>
    /// <param name="loggingConfiguration">Specific configuration to handle log data.</param>
    protected override Dictionary<Guid, AMQPConfiguration> GetConfigurationDictionary(
        Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug(
            "Getting configuration dictionary for AMQP with {Count} configurations",
            loggingConfiguration.Amqps.Count);

        // Includes disabled configurations as well, and throws ArgumentException if two entries
        // share a ConfigurationId.
        var configs = loggingConfiguration.Amqps
            .ToDictionary(c => c.ConfigurationId);

        return configs;
    }

    /// <summary>
    ///     Returns payload from messages body.
    /// </summary>
    protected override Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken)
    {
        _logger.LogDebug(
            "Extracting payload from AMQP message");

        // Returns the body the collector already extracted, which is empty rather than null for a
        // text message with no content; no broker call is made.
        return Task.FromResult(message.AmqpMessageType.MessageBody);
    }
}
