using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.Services.ActiveMq;

/// <summary>
/// ActiveMQ Admin Operations Service (DELETE + POST)
/// </summary>
public interface IActiveMqAdminService
{
    /// <summary>
    /// Deletes messages from a queue using Admin Console DELETE endpoint
    /// </summary>
    /// <param name="broker">ActiveMQ broker configuration</param>
    /// <param name="queueName">Queue name (SimpleName without prefix)</param>
    /// <param name="messageIds">List of BrokerInTime message IDs to delete</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Delete operation result</returns>
    Task<DeleteMessagesResult> DeleteMessagesAsync(ActiveMqBroker broker, string queueName, IEnumerable<string> messageIds, CancellationToken ct);

    /// <summary>
    /// Posts (creates) a new message to a queue using Admin Console POST endpoint
    /// </summary>
    /// <param name="broker">ActiveMQ broker configuration</param>
    /// <param name="request">Post message request with queue name and message body</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>True if successful</returns>
    Task<bool> PostMessageAsync(ActiveMqBroker broker, PostMessageRequest request, CancellationToken ct);
}
