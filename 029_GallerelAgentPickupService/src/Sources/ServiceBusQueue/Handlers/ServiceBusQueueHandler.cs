/*
 * Settles Service Bus deliveries held in a UnionType: an acknowledgement completes the message,
 * and an error dead-letters it. Both paths log the outcome with the message's sequence number and
 * swallow any exception from settling, so callers never see a failed complete or dead-letter.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Interfaces.Collector;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Sources.ServiceBusQueue.Handlers;

/// <summary>
/// Central place to settle Azure Service Bus deliveries.
/// </summary>
public class ServiceBusQueueHandler : IErrorHandler, ILogAcknowledgementHandler {
    private readonly ILogger<ServiceBusQueueHandler> _logger;

    public ServiceBusQueueHandler(ILogger<ServiceBusQueueHandler> logger) => _logger = logger;

    public SourceType HandledType => SourceType.ServiceBusQueue;

    /// <inheritdoc />
    public async Task HandleAckAsync(UnionType message, CancellationToken ct) {
        try {
            // This assumes the union carries a Service Bus message; completing it removes the
            // message from the queue.
            await message.ServiceBusQueueMessageType!.CompleteAsync(ct);
            _logger.LogDebug("Completed SB msg {Seq}",
                             message.ServiceBusQueueMessageType.SequenceNumber);
        } catch (Exception ex) {
            // The exception is logged but not rethrown, so processing goes on.
            _logger.LogError(ex, "Failed to complete SB msg {Seq}",
                             message.ServiceBusQueueMessageType!.SequenceNumber);
        }
    }

    /// <inheritdoc />
    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken ct) {
        try {
            // The error text is not passed to the broker; it appears only in the warning log
            // below.
            await message.ServiceBusQueueMessageType!.DeadLetterAsync(ct);
            _logger.LogWarning("Dead-lettered SB msg {Seq} due to {Err}",
                               message.ServiceBusQueueMessageType.SequenceNumber,
                               error);
        } catch (Exception ex) {
            _logger.LogError(ex, "Failed to dead-letter SB msg {Seq}",
                             message.ServiceBusQueueMessageType!.SequenceNumber);
        }
    }
}
