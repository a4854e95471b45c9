using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services
{
    /// <summary>
    /// MSMQ connection/query service.
    /// Provides a clean API for queue operations without exposing implementation details.
    /// Testable and mockable for unit testing.
    /// </summary>
    public interface IMsmqConnectionService
    {
        /// <summary>
        /// Gets all private queues on the specified hostname.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of queue info objects.</returns>
        Task<List<MsmqQueueInfo>> GetPrivateQueuesAsync(string hostname, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all public queues on the specified hostname.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of queue info objects.</returns>
        Task<List<MsmqQueueInfo>> GetPublicQueuesAsync(string hostname, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all system queues on the specified hostname.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of queue info objects.</returns>
        Task<List<MsmqQueueInfo>> GetSystemQueuesAsync(string hostname, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the queue depth (message count) for a specific queue.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Queue depth in number of messages, or null on error.</returns>
        Task<int?> GetQueueDepthAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the timestamp of the oldest message in the queue.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>DateTimeOffset of the oldest message (SentTime), or null if queue is empty or error occurs.</returns>
        Task<System.DateTimeOffset?> GetOldestMessageTimestampAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the journal queue depth (message count in the journal).
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Journal depth in number of messages, or 0 on error.</returns>
        Task<int> GetJournalQueueDepthAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the timestamp of the oldest message in the journal.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>DateTimeOffset of the oldest journal message (SentTime), or null if journal is empty or error occurs.</returns>
        Task<System.DateTimeOffset?> GetJournalOldestTimestampAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the maximum queue size in KB.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Maximum queue size in KB, or null on error or if unknown.</returns>
        Task<long?> GetMaxQueueSizeKbAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the size of the queue in BYTES.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Queue size in BYTES, or null on error or if unknown.</returns>
        Task<long?> GetBytesInQueueAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the size of the journal queue in BYTES.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Journal queue size in BYTES, or null on error or if unknown.</returns>
        Task<long?> GetBytesInJournalQueueAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the MSMQ machine-level properties for the specified hostname.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The machine properties.</returns>
        Task<MsmqMachineProperties> GetMachinePropertiesAsync(string hostname, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the maximum journal queue size in KB.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="queueName">The queue name.</param>
        /// <param name="type">The queue type (Private, Public, or System).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Maximum journal queue size in KB, or null on error or if unknown.</returns>
        Task<long?> GetMaxJournalQueueSizeKbAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Verifies that MSMQ is accessible on the specified hostname.
        /// </summary>
        /// <param name="hostname">The target hostname.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>True if MSMQ is operational; otherwise false.</returns>
        Task<bool> VerifyMsmqServiceAsync(string hostname, CancellationToken cancellationToken = default);
    }
}
