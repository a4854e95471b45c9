using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.ViewModels;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.MessageQueue.Abstractions.Msmq
{
    /// <summary>
    /// Admin-oriented MSMQ operations used by the MessageQueue UI and controllers.
    /// </summary>
    public interface IMsmqAdminService
    {
        /// <summary>
        /// Lists MSMQ messages with paging metadata.
        /// </summary>
        Task<(PaginationViewModel pagination, List<ListQueueMessagesRowViewModel> messages)> ListMessagesAsync(
            string computerName,
            string queueName,
            string categoryName,
            int page,
            int pageSize,
            CancellationToken ct = default);

        /// <summary>
        /// Gets one message by identifier via peek semantics.
        /// </summary>
        Task<QueueMessage> GetMessageAsync(
            string computerName,
            string queueName,
            string categoryName,
            string messageId,
            CancellationToken ct = default);

        /// <summary>
        /// Posts one message body into an MSMQ queue.
        /// </summary>
        Task<bool> PostMessageAsync(
            string computerName,
            string queueName,
            string categoryName,
            string label,
            byte[] body,
            bool isTransactional,
            string formatterName,
            string encoding,
            CancellationToken ct = default);

        /// <summary>
        /// Deletes selected messages by identifier.
        /// </summary>
        Task<(bool success, string message)> DeleteMessagesAsync(
            string computerName,
            string queueName,
            string categoryName,
            string[] messageIds,
            bool? isTransactional = null,
            CancellationToken ct = default);

        /// <summary>
        /// Downloads one message body for producer-side save/download flows.
        /// </summary>
        Task<byte[]> DownloadMessageAsync(
            string computerName,
            string queueName,
            string categoryName,
            string messageId,
            string formatterName,
            string encoding,
            CancellationToken ct = default);

        /// <summary>
        /// Purges all messages from queue.
        /// </summary>
        Task<(bool success, string message)> PurgeQueueAsync(
            string computerName,
            string queueName,
            string categoryName,
            CancellationToken ct = default);

        /// <summary>
        /// Gets queue properties and configuration view model.
        /// </summary>
        Task<QueuePropertiesViewModel> GetQueuePropertiesAsync(
            string computerName,
            string queueName,
            string categoryName,
            CancellationToken ct = default);
    }
}
