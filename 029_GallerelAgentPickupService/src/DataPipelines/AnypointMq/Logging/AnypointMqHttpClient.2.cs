/*
 * Talks to Anypoint MQ over REST to poll queues, acknowledge messages and post bodies to a
 * dead-letter queue. The enabled configurations come from the options monitor and are replaced as
 * a whole list whenever settings change. PollAllAsync fans out one PollAsync per enabled
 * configuration and collects the results by configuration id. Every call builds a regional base
 * address from the region id and EU flag, sends the organization id header, and throws on any
 * non-success status.
 */
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Interfaces;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http.Json;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging
{
    public class AnypointMqHttpClient : IAnypointMqHttpClient, IDisposable
    {
        private readonly HttpClient _client;
        private readonly ILogger<AnypointMqHttpClient> _logger;
        /// <summary>
        /// Always replaced with a new list and never changed in place, so a poll that already read
        /// the old list keeps iterating it.
        /// </summary>
        private List<AnypointMqConfiguration> _configs;
        /// <summary>
        /// Keeps the change subscription so Dispose can stop further configuration updates.
        /// </summary>
        private readonly IDisposable _settingsSub;

        public AnypointMqHttpClient(
            HttpClient client,
            IOptionsMonitor<AgentSettingsModel> settingOptionsMonitor,
            ILogger<AnypointMqHttpClient> logger)
        {
            _client = client;
            _logger = logger;
            UpdateConfigs(settingOptionsMonitor.CurrentValue);
            
            _logger.LogDebug("AnypointMqHttpClient initialized with {ConfigCount} configurations", _configs.Count);
            _settingsSub = settingOptionsMonitor.OnChange(UpdateConfigs);
        }

        private void UpdateConfigs(AgentSettingsModel s)
        {
            // Only enabled entries are kept, sorted by ConfigurationId; when none are enabled,
            // PollAllAsync issues no requests and returns an empty dictionary.
            _configs = s.Logging.AnypointMQs
                .Where(c => c.Enabled)
                .OrderBy(c => c.ConfigurationId)
                .ToList();
            _logger.LogDebug("AnypointMQ configurations updated, now have {ConfigCount} enabled configs", _configs.Count);
        }

        // poll the queue of every enabled config and return the messages per config
        public async Task<Dictionary<Guid, IReadOnlyList<AnypointMqMessage>>> PollAllAsync(CancellationToken ct)
        {
            _logger.LogDebug("PollAllAsync started for {ConfigCount} configurations", _configs.Count);
            
            var result = new Dictionary<Guid, IReadOnlyList<AnypointMqMessage>>();

            // All queues are polled concurrently; Task.WhenAll faults if any single poll throws,
            // and then no results are returned for the other queues either.
            var tasks = _configs.Select(async cfg =>
            {
                _logger.LogDebug("Polling queue {Queue} for config {ConfigId}", cfg.Queue, cfg.ConfigurationId);
                
                var raw = await PollAsync(
                    queue: cfg.Queue,
                    clientId: cfg.UseConnectedApp ? cfg.ClientId : cfg.Username,
                    clientSecret: cfg.UseConnectedApp ? cfg.ClientSecret : cfg.Password,
                    organizationId: cfg.OrganizationId,
                    regionId: cfg.RegionId,
                    isEuPanel: cfg.IsEuPanel,
                    max: cfg.ActiveConsumers * 10,
                    timeoutMs: 10000,
                    ct: ct);

                _logger.LogDebug("Received {MessageCount} messages from queue {Queue} for config {ConfigId}", raw.Count, cfg.Queue, cfg.ConfigurationId);
                return (cfg.ConfigurationId, raw);
            });

            var pairs = await Task.WhenAll(tasks);
            foreach (var (id, msgs) in pairs)
            {
                // Results are assigned by indexer, so two configurations with the same id leave
                // only the last result.
                result[id] = msgs;
            }
            
            _logger.LogDebug("PollAllAsync completed, retrieved messages from {QueueCount} queues", result.Count);
            return result;
        }

        // low-level: poll queue
        public async Task<IReadOnlyList<AnypointMqMessage>> PollAsync(string queue, string clientId, string clientSecret, string organizationId, string regionId, bool isEuPanel, int max, int timeoutMs, CancellationToken ct)
        {
            _logger.LogDebug("Polling queue {Queue} in region {Region} (EU: {IsEU}), max messages: {Max}, timeout: {Timeout}ms", queue, regionId, isEuPanel, max, timeoutMs);
            
            // The region id goes into the host name, and the EU flag selects the eu1 host; the
            // trailing slash makes the relative path below append to the version segment rather
            // than replace it.
            var baseUri = new Uri(string.Format(isEuPanel ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/" : "https://mq-{0}.anypoint.mulesoft.com/api/v1/", regionId));
            using var req = new HttpRequestMessage(HttpMethod.Post, new Uri(baseUri, "queues/" + queue + "/messages/consumers"));
            
            req.Headers.Add("x-organization-id", organizationId);
            req.Content = JsonContent.Create(new { clientId, clientSecret, max, waitTimeoutMs = timeoutMs });
            
            using var res = await _client.SendAsync(req, ct);
            res.EnsureSuccessStatusCode();
            
            var parsed = await res.Content.ReadFromJsonAsync<PollMessagesResponse>(cancellationToken: ct);
            _logger.LogDebug("Poll completed for queue {Queue}, received {Count} messages", queue, parsed?.Messages?.Count ?? 0);
            // A null response or a missing messages array both become an empty list, so callers
            // never receive null.
            return parsed?.Messages ?? new();
        }

        // ack one message
        public async Task AckAsync(string messageId, string lockId, string organizationId, string regionId, bool isEuPanel, CancellationToken ct)
        {
            _logger.LogDebug("Acknowledging message {MessageId} with lock {LockId} in region {Region}", messageId, lockId, regionId);
            
            var baseUri = new Uri(string.Format(isEuPanel ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/" : "https://mq-{0}.anypoint.mulesoft.com/api/v1/", regionId));
            using var req = new HttpRequestMessage(HttpMethod.Post, new Uri(baseUri, "messages/ack"));
            
            req.Headers.Add("x-organization-id", organizationId);
            // The server identifies the message to acknowledge by the message id together with its
            // lock id from the poll.
            req.Content = JsonContent.Create(new { messageId, lockId });
            
            using var res = await _client.SendAsync(req, ct);
            res.EnsureSuccessStatusCode();
            _logger.LogDebug("Message {MessageId} acknowledged successfully", messageId);
        }

        // send body to dlq
        public async Task SendToDlqAsync(string queue, string body, string organizationId, string regionId, bool isEuPanel, CancellationToken ct)
        {
            _logger.LogDebug("Sending message to DLQ {Queue} in region {Region}, body length: {Length}", queue, regionId, body.Length);
            
            var baseUri = new Uri(string.Format(isEuPanel ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/" : "https://mq-{0}.anypoint.mulesoft.com/api/v1/", regionId));
            using var req = new HttpRequestMessage(HttpMethod.Post, new Uri(baseUri, "queues/" + queue + "/messages"));
            
            req.Headers.Add("x-organization-id", organizationId);
            // The single body is wrapped in a one-element messages array.
            req.Content = JsonContent.Create(new
            {
                messages = new[] { new { body } }
            });
            
            using var res = await _client.SendAsync(req, ct);
            res.EnsureSuccessStatusCode();
            _logger.LogDebug("Message sent to DLQ {Queue} successfully", queue);
        }

        public void Dispose()
        {
            _logger.LogDebug("Disposing AnypointMqHttpClient");
            _settingsSub?.Dispose();
        }
    }
}
