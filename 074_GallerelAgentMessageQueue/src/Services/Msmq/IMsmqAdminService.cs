/*
 * Declares queue administration operations, each of which addresses a queue by computer name,
 * queue name and category name and takes an optional cancellation token. Listing returns
 * pagination data along with the rows, and delete and purge report success together with a
 * message.
 */
namespace Gallerel.Agent.MessageQueue.Services.Msmq;

using Gallerel.Agent.MessageQueue.Models;

using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.ViewModels;

using System.Collections.Generic;

using System.Threading;

using System.Threading.Tasks;

/// <summary>
/// Provides MSMQ queue administration operations including message listing, posting, deletion, and purging.
/// </summary>
public interface IMsmqAdminService
{
    /// <summary>
    /// Returns a tuple of the pagination view model and the rows of the requested page, chosen by
    /// page and pageSize.
    /// </summary>
    Task<(global::Gallerel.Libraries.Models.Generic.Mustache.ViewModels.PaginationViewModel, List<ListQueueMessagesRowViewModel>)> ListMessagesAsync(
        string computerName,
        string queueName,
        string categoryName,
        int page,
        int pageSize,
        CancellationToken ct = default);

    Task<QueueMessage> GetMessageAsync(
        string computerName,
        string queueName,
        string categoryName,
        string messageId,
        CancellationToken ct = default);

    /// <summary>
    /// Success is reported as a plain bool, unlike delete and purge, which also return a message.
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
    /// Takes several message ids in one call and returns a success flag with a message text.
    /// </summary>
    Task<(bool IsSuccess, string Message)> DeleteMessagesAsync(
        string computerName,
        string queueName,
        string categoryName,
        string[] messageIds,
        CancellationToken ct = default);

    Task<byte[]> DownloadMessageAsync(
        string computerName,
        string queueName,
        string categoryName,
        string messageId,
        string formatterName,
        string encoding,
        CancellationToken ct = default);

    Task<(bool IsSuccess, string Message)> PurgeQueueAsync(
        string computerName,
        string queueName,
        string categoryName,
        CancellationToken ct = default);

    Task<QueuePropertiesViewModel> GetQueuePropertiesAsync(
        string computerName,
        string queueName,
        string categoryName,
        CancellationToken ct = default);
}
