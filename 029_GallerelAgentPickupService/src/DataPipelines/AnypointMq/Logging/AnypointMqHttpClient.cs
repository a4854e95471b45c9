/*
 * Talks to the Anypoint MQ REST API over a shared HttpClient: it polls queues for messages,
 * acknowledges a message by its lock, and posts a body to a dead-letter queue. Each call builds
 * its own request against a regional host chosen from the region id and the EU flag, and carries
 * the organization id in an x-organization-id header. The list of enabled configurations is built
 * once in the constructor and rebuilt on every settings change. PollAllAsync reads that list to
 * poll every queue at once and returns the messages grouped by configuration id. Dispose ends the
 * settings subscription.
 */
using System.Text.Json.Serialization;

using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Interfaces;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging;

using System.Net.Http.Json;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;

using Microsoft.Extensions.Options;

public class AnypointMqHttpClient : IAnypointMqHttpClient, IDisposable
{
    private readonly HttpClient _client;
    private readonly ILogger<AnypointMqHttpClient> _logger;
    /// <summary>
    /// Registration returned by OnChange; disposing it in Dispose stops further configuration
    /// callbacks.
    /// </summary>
    private readonly IDisposable? _settingsSub;
    /// <summary>
    /// Replaced with a new list on each change rather than modified, so a poll that is already
    /// enumerating the old list is unaffected.
    /// </summary>
    private List<Models.AnypointMqConfiguration> _configs;

    public AnypointMqHttpClient(HttpClient client,
                                IOptionsMonitor<AgentSettingsModel> settingOptionsMonitor,
                                ILogger<AnypointMqHttpClient> logger)
    {
        _client = client;
        _logger = logger;

        // Initialize with current configuration
        UpdateConfigs(settingOptionsMonitor.CurrentValue);
        _logger.LogDebug("AnypointMqHttpClient initialized with {ConfigCount} configurations", _configs.Count);

        // Register for configuration changes
        _settingsSub = settingOptionsMonitor.OnChange(UpdateConfigs);
    }

    private void UpdateConfigs(AgentSettingsModel s)
    {
        // Only configurations with Enabled set are kept. They are ordered by ConfigurationId so
        // that each rebuild yields the same order.
        _configs = s.Logging.AnypointMQs
            .Where(c => c.Enabled)
            .OrderBy(c => c.ConfigurationId)
            .ToList();

        _logger.LogDebug("AnypointMQ configurations updated, now have {ConfigCount} enabled configs", _configs.Count);
    }

    #region Configuration-based operations

    /// <summary>
    /// Polls messages for all configured AnypointMQ instances and returns a dictionary
    /// mapping Configuration IDs to their respective messages.
    /// </summary>
    public async Task<Dictionary<Guid, IReadOnlyList<AnypointMqMessage>>> PollAllAsync(CancellationToken ct)
    {
        _logger.LogDebug("PollAllAsync started for {ConfigCount} configurations", _configs.Count);

        Dictionary<Guid, IReadOnlyList<AnypointMqMessage>> result = [];

        // Select is lazy: the polls start when Task.WhenAll enumerates the sequence, so all queues
        // are polled concurrently. A connected-app configuration authenticates with ClientId and
        // ClientSecret, and any other with Username and Password. The batch size is
        // ActiveConsumers times ten, so the default of 3 asks for at most 30 messages.
        IEnumerable<Task<(Guid ConfigId, IReadOnlyList<AnypointMqMessage> Messages)>> tasks =
            _configs.Select(async cfg =>
            {
                _logger.LogDebug("Polling queue {Queue} for config {ConfigId}", cfg.Queue, cfg.ConfigurationId);
                IReadOnlyList<AnypointMqMessage> messages = await PollAsync(
                    cfg.Queue,
                    cfg.UseConnectedApp ? cfg.ClientId : cfg.Username,
                    cfg.UseConnectedApp ? cfg.ClientSecret : cfg.Password,
                    cfg.OrganizationId,
                    cfg.RegionId,
                    cfg.IsEuPanel,
                    max: cfg.ActiveConsumers * 10,
                    timeoutMs: 10_000,
                    ct);
                _logger.LogDebug("Received {MessageCount} messages from queue {Queue} for config {ConfigId}",
                    messages.Count, cfg.Queue, cfg.ConfigurationId);
                return (cfg.ConfigurationId, messages);
            });

        (Guid ConfigId, IReadOnlyList<AnypointMqMessage> Messages)[] results = await Task.WhenAll(tasks);

        foreach ((Guid ConfigId, IReadOnlyList<AnypointMqMessage> Messages) t in results)
        {
            (Guid ConfigId, IReadOnlyList<AnypointMqMessage> Messages) = t;
            // Indexer assignment, so a repeated ConfigurationId keeps only the last poll's
            // messages.
            result[ConfigId] = Messages;
        }

        _logger.LogDebug("PollAllAsync completed, retrieved messages from {QueueCount} queues", result.Count);
        return result;
    }
    #endregion

    #region Primitive per-instance operations

    public async Task<IReadOnlyList<AnypointMqMessage>> PollAsync(
        string queue,
        string clientId,
        string clientSecret,
        string organizationId,
        string regionId,
        bool isEuPanel,
        int max,
        int timeoutMs,
        CancellationToken ct)
    {
        _logger.LogDebug("Polling queue {Queue} in region {Region} (EU: {IsEU}), max messages: {Max}, timeout: {Timeout}ms",
            queue, regionId, isEuPanel, max, timeoutMs);

        // The region id fills the {0} placeholder in the host name, giving a host of mq- followed
        // by the region; the eu1 form of that host is used when isEuPanel is true.
        var baseAddress = isEuPanel
            ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/"
            : "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

        var baseUri = new Uri(string.Format(baseAddress, regionId), UriKind.Absolute);
        var requestUri = new Uri(baseUri, $"queues/{queue}/messages/consumers");

        using var req = new HttpRequestMessage(HttpMethod.Post, requestUri);
        req.Headers.Add("x-organization-id", organizationId);

        // The credentials travel in the JSON body, alongside the batch size and the timeout in
        // milliseconds.
        req.Content = JsonContent.Create(new { clientId, clientSecret, maxMessages = max, timeout = timeoutMs });

        using var res = await _client.SendAsync(req, ct);
        // A non-success status throws HttpRequestException before the body is read.
        res.EnsureSuccessStatusCode();

        PollMessagesResponse? pollResponse = await res.Content.ReadFromJsonAsync<PollMessagesResponse>(ct);
        _logger.LogDebug("Poll completed for queue {Queue}, received {Count} messages", queue, pollResponse?.Messages?.Count ?? 0);
        // A null response and a missing messages array both yield an empty list.
        return pollResponse?.Messages ?? [];
    }

    public async Task AckAsync(
        string messageId,
        string lockId,
        string organizationId,
        string regionId,
        bool isEuPanel,
        CancellationToken ct)
    {
        _logger.LogDebug("Acknowledging message {MessageId} with lock {LockId} in region {Region}", messageId, lockId, regionId);

        var baseAddress = isEuPanel
            ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/"
            : "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

        var baseUri = new Uri(string.Format(baseAddress, regionId), UriKind.Absolute);
        var requestUri = new Uri(baseUri, "messages/ack");

        using var req = new HttpRequestMessage(HttpMethod.Post, requestUri);
        req.Headers.Add("x-organization-id", organizationId);

        // Sends the message id together with the lock id received with the polled message.
        req.Content = JsonContent.Create(new { messageId, lockId });

        using var res = await _client.SendAsync(req, ct);
        res.EnsureSuccessStatusCode();
        _logger.LogDebug("Message {MessageId} acknowledged successfully", messageId);
    }

    public async Task SendToDlqAsync(
        string queue,
        string body,
        string organizationId,
        string regionId,
        bool isEuPanel,
        CancellationToken ct)
    {
        _logger.LogDebug("Sending message to DLQ {Queue} in region {Region}, body length: {Length}",
            queue, regionId, body.Length);

        var baseAddress = isEuPanel
            ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/"
            : "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

        var baseUri = new Uri(string.Format(baseAddress, regionId), UriKind.Absolute);
        var requestUri = new Uri(baseUri, $"queues/{queue}/messages");

        using var req = new HttpRequestMessage(HttpMethod.Post, requestUri);
        req.Headers.Add("x-organization-id", organizationId);

        // Posts a one-element messages array holding only the body; the original headers and
        // message id are not included.
        req.Content = JsonContent.Create(new { messages = new[] { new { body } } });

        using var res = await _client.SendAsync(req, ct);
        res.EnsureSuccessStatusCode();
        _logger.LogDebug("Message sent to DLQ {Queue} successfully", queue);
    }

    #endregion

    public void Dispose()
    {
        _logger.LogDebug("Disposing AnypointMqHttpClient");
        _settingsSub?.Dispose();
    }

}
