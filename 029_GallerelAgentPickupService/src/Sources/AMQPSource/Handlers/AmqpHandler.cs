using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.AMQPSource.Helpers;

namespace Gallerel.Agent.PickupService.Sources.AMQPSource.Handlers;

/// <summary>
/// Handler for processing AMQP messages and handling error routing.
/// </summary>
public class AmqpHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly Dictionary<Guid, AMQPSourceConfiguration> _configs;
    private readonly object _configsLock = new();
    private readonly ILogger<AmqpHandler> _logger;
    private readonly AmqpHelper _amqpHelper;

    /// <summary>
    /// Initializes a new instance of the <see cref="AmqpHandler"/> class.
    /// </summary>
    /// <param name="optionsMonitor">The options monitor for configuration.</param>
    /// <param name="logger">The logger instance.</param>
    /// <param name="amqpHelper">The AMQP helper for operations.</param>
    public AmqpHandler(
        IOptionsMonitor<SettingsModel> optionsMonitor,
        ILogger<AmqpHandler> logger,
        AmqpHelper amqpHelper)
    {
        // Keeps every configuration, disabled ones too, so errors for any known ID can still be
        // routed.
        _configs = optionsMonitor.CurrentValue.AMQPs.ToDictionary(f => f.SourceConfigId);
        _logger = logger;
        _amqpHelper = amqpHelper;

        // The change callback clears and refills this plain Dictionary under the same lock that
        // HandleErrorAsync takes when reading it.
        optionsMonitor.OnChange(updatedConfig =>
        {
            lock (_configsLock)
            {
                _configs.Clear();
                foreach (var pathCfg in updatedConfig.AMQPs)
                {
                    _configs[pathCfg.SourceConfigId] = pathCfg;
                }
            }
        });
    }

    /// <summary>
    /// Gets the SourceType handled by this handler.
    /// </summary>
    public SourceType HandledType { get => SourceType.Amqp; }

    /// <inheritdoc />
    public async Task HandleAckAsync(UnionType message, CancellationToken token)
    {
        try
        {
            await _amqpHelper.AckMessageAsync(message.AmqpMessageType!.RawMessage);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to acknowledge message {Id} in config {SourceId}", 
                message.AmqpMessageType!.RawMessage.NMSMessageId, message.SourceConfigId);
        }
    }

    /// <inheritdoc />
    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken token)
    {
        // An unknown ID returns before the finally block, so the message is neither dead-lettered
        // nor acknowledged.
        if (!TryGetConfig(message.SourceConfigId, out AMQPSourceConfiguration? config))
        {
            _logger.LogError("Config not found for {Id}", message.SourceConfigId);
            return;
        }

        try
        {
            await _amqpHelper.SendToDeadLetterAsync(config, message.AmqpMessageType!.MessageBody, token);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to handle error for {Id}: {Message}", message.SourceConfigId, exception.Message);
        }
        finally
        {
            // The ack runs even when the DLQ send failed, so the source message is removed from
            // its queue either way; an exception thrown here is not caught.
            await _amqpHelper.AckMessageAsync(message.AmqpMessageType.RawMessage);
        }
    }

    private bool TryGetConfig(Guid id, [NotNullWhen(true)] out AMQPSourceConfiguration? config)
    {
        lock (_configsLock)
        {
            return _configs.TryGetValue(id, out config);
        }
    }
}
