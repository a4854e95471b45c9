using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Interfaces
{
    /// <summary>Thin interface over the Anypoint MQ REST API.</summary>
    public interface IAnypointMqHttpClient
    {
        /// <summary>
        /// Polls all configured queues across all sources and returns a dictionary keyed by SourceId.
        /// Resolves an OAuth token per source, then polls each queue with exponential-backoff retry on HTTP 429.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>A dictionary mapping SourceId to the list of messages received for that source.</returns>
        Task<Dictionary<Guid, IReadOnlyList<AnypointMqMessage>>> PollAllAsync(CancellationToken ct);

        /// <summary>
        /// Polls a single queue using a pre-obtained OAuth token and returns the messages received.
        /// Applies exponential-backoff retry on HTTP 429 Too Many Requests.
        /// </summary>
        /// <param name="queue">The Anypoint MQ queue name to poll.</param>
        /// <param name="clientId">The OAuth client ID (Anypoint Connected App).</param>
        /// <param name="clientSecret">The OAuth client secret (Anypoint Connected App).</param>
        /// <param name="organizationId">The Anypoint organization this MQ belongs to.</param>
        /// <param name="regionId">Anypoint MQ  Cloud Hub Region ID.</param>
        /// <param name="isEuPanel">True to use the EU Anypoint MQ base URL instead of the default US panel.</param>
        /// <param name="max">Maximum number of messages to retrieve in this poll (Anypoint caps at 10).</param>
        /// <param name="timeoutMs">Long-poll timeout in milliseconds sent as the timeout query parameter.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>A read-only list of <see cref="AnypointMqMessage"/> records received from the queue.</returns>
        Task<IReadOnlyList<AnypointMqMessage>> PollAsync(
            string queue, string clientId, string clientSecret, string organizationId,
            string regionId, bool isEuPanel, int max, int timeoutMs, CancellationToken ct);

        /// <summary>
        /// Acknowledges a message by sending a DELETE request to the Anypoint MQ API.
        /// Applies retry on HTTP 429. A 404 is treated as benign (already deleted).
        /// </summary>
        /// <param name="messageId">The Anypoint MQ message ID to acknowledge.</param>
        /// <param name="lockId">The lock ID obtained from the poll response.</param>
        /// <param name="organizationId">The Anypoint organization this MQ belongs to.</param>
        /// <param name="regionId">Anypoint  Cloud Hub Region ID.</param>
        /// <param name="isEuPanel">True to use the EU Anypoint MQ base URL instead of the default US panel.</param>
        /// <param name="ct">Cancellation token.</param>
        Task AckAsync(string messageId, string lockId, string organizationId, string regionId, bool isEuPanel, CancellationToken ct);

        /// <summary>
        /// Routes a message to the dead-letter queue (DLQ) by POSTing the message body to <c>{queue}.dlq</c>.
        /// </summary>
        /// <param name="queue">The queue name used to determine the DLQ destination.</param>
        /// <param name="body">The original message body to forward to the DLQ.</param>
        /// <param name="organizationId">The organization this MQ belongs to.</param>
        /// <param name="regionId">Anypoint  Cloud Hub Region ID.</param>
        /// <param name="isEuPanel">True to use the EU Anypoint MQ base URL instead of the default US panel.</param>
        /// <param name="ct">Cancellation token.</param>
        Task SendToDlqAsync(string queue, string body, string organizationId, string regionId, bool isEuPanel, CancellationToken ct);
    }
}
