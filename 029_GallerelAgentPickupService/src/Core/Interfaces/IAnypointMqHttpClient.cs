namespace Gallerel.Agent.PickupService.Core.Interfaces;

using Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// HTTP abstraction for polling Anypoint MQv2 Cloud REST endpoints.
/// Backed by <c>IHttpClientFactory</c> — never instantiate <c>HttpClient</c> directly.
/// </summary>
public interface IAnypointMqHttpClient
{
    /// <summary>
    /// Polls messages across every configured connector.
    /// </summary>
    Task<Dictionary<Guid, IReadOnlyList<AnypointMqMessage>>> PollAllAsync(CancellationToken ct);

    /// <summary>
    /// Polls messages from a destination. <paramref name="isEuPanel"/> routes the request to
    /// the EU base URL; otherwise the default.
    /// </summary>
    /// <param name="max">Max messages per call.</param>
    /// <param name="timeoutMs">Server-side long-poll timeout in milliseconds.</param>
    Task<IReadOnlyList<AnypointMqMessage>> PollAsync(string queue, string clientId, string clientSecret, string organizationId, string regionId, bool isEuPanel, int max, int timeoutMs, CancellationToken ct);

    /// <summary>
    /// Acknowledges a message using the id and lock id returned by a previous poll.
    /// </summary>
    Task AckAsync(string messageId, string lockId, string organizationId, string regionId, bool isEuPanel, CancellationToken ct);

    /// <summary>
    /// Publishes a message body to the configured dead-letter queue.
    /// </summary>
    Task SendToDlqAsync(string queue, string body, string organizationId, string regionId, bool isEuPanel, CancellationToken ct);
}
