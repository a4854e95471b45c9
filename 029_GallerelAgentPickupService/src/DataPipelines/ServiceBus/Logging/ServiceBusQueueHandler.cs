/*
 * Settles Service Bus messages carried inside LogUnionType by calling the delegates stored on
 * ServiceBusQueueMessageType instead of using a client directly. On success the message is
 * completed. On error it goes through the backout delegate when one is set and is dead-lettered
 * otherwise. Both handlers log and return when the union has no Service Bus payload. They also
 * catch and log any exception from the delegate, so a failed settlement never propagates to the
 * caller.
 */
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;

namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging;

/// <summary>
/// Implements both <see cref="IErrorHandler"/> and <see cref="ILogAcknowledgementHandler"/>.
/// For Azure Service Bus we:
///  - ACK: Complete() on success
///  - Error: Backout() if BackoutQueue is configured, else DeadLetter()
/// </summary>
public class ServiceBusQueueHandler :
    IErrorHandler, ILogAcknowledgementHandler
{
    private readonly ILogger<ServiceBusQueueHandler> _logger;

    public ServiceBusQueueHandler(
        ILogger<ServiceBusQueueHandler> logger)
    {
        _logger = logger;
        _logger.LogDebug("ServiceBusQueueHandler initialized");
    }

    /// <summary> Only handles Azure Service Bus Queue sources. </summary>
    public SourceType HandledType => SourceType.ServiceBusQueue;

    /// <inheritdoc/>
    public async Task HandleAckAsync(
        LogUnionType message,
        CancellationToken ct)
    {
        ServiceBusQueueMessageType? serviceBusMessage = message.ServiceBusQueueMessageType;

        // Without the Service Bus payload there is nothing to settle, so the call only logs an
        // error and returns normally.
        if (serviceBusMessage == null)
        {
            _logger.LogError("HandleAckAsync called with null ServiceBusQueueMessageType");
            return;
        }

        _logger.LogDebug("HandleAckAsync called for ServiceBusQueue message {Seq}", serviceBusMessage.SequenceNumber);

        // A failure inside CompleteAsync is logged and swallowed, so the caller is not told that
        // completion failed.
        try
        {
            await serviceBusMessage.CompleteAsync(ct);
            _logger.LogDebug("Completed SB msg {Seq}", serviceBusMessage.SequenceNumber);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to complete SB msg {Seq}", serviceBusMessage.SequenceNumber);
        }
    }

    /// <inheritdoc/>
    public async Task HandleErrorAsync(
        LogUnionType message,
        string error,
        CancellationToken ct)
    {
        ServiceBusQueueMessageType? serviceBusMessage = message.ServiceBusQueueMessageType;

        if (serviceBusMessage == null)
        {
            _logger.LogError("HandleErrorAsync called with null ServiceBusQueueMessageType");
            return;
        }

        _logger.LogDebug("HandleErrorAsync called for ServiceBusQueue message {Seq}, error: {Error}", serviceBusMessage.SequenceNumber, error);

        try
        {
            // BackoutAsync is null when no backout queue is configured. DeadLetterAsync has a
            // no-op default, so the fallback branch always has a delegate to call.
            if (serviceBusMessage.BackoutAsync != null)
            {
                await serviceBusMessage.BackoutAsync(ct);
                _logger.LogWarning("Backout SB msg {Seq} due to {Err}", serviceBusMessage.SequenceNumber, error);
            }
            else
            {
                await serviceBusMessage.DeadLetterAsync(ct);
                _logger.LogWarning("Dead-lettered SB msg {Seq} due to {Err}", serviceBusMessage.SequenceNumber, error);
            }
        }
        catch (Exception ex)
        {
            // One catch covers both branches, which is why the log text names both actions.
            _logger.LogError(ex, "Failed to dead-letter/backout SB msg {Seq}", serviceBusMessage.SequenceNumber);
        }
    }
}
