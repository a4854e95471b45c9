/*
 * Polls, acknowledges and dead-letters Anypoint MQ messages over HTTP for the enabled Anypoint MQ
 * sources in the settings. The constructor takes a snapshot of the enabled configurations and
 * subscribes to settings changes so the list is rebuilt on each reload; Dispose ends that
 * subscription. PollAllAsync starts one PollAsync per configuration concurrently and gathers the
 * messages by source configuration id. AckAsync and SendToDlqAsync work on single messages, using
 * the same regional base address and organization header.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;
using System.Net.Http.Json;
using System.Text.Json;

namespace Gallerel.Agent.PickupService.Core.HttpTypedClient
{
    using Gallerel.Agent.PickupService.Core.Interfaces;

    public class AnypointMqHttpClient : IAnypointMqHttpClient, IDisposable
    {
        private readonly HttpClient _client;
        private readonly ILogger<AnypointMqHttpClient> _logger;
        private readonly IDisposable _settingsSub;

        /// <summary>
        /// Replaced by a new list on each settings change rather than edited in place, so a
        /// PollAllAsync already iterating the previous list is not disturbed.
        /// </summary>
        private List<AnypointMqSourceConfiguration> _configs;

        public AnypointMqHttpClient(
            HttpClient client,
            IOptionsMonitor<SettingsModel> settingOptionsMonitor,
            ILogger<AnypointMqHttpClient> logger)
        {
            _client = client;
            _logger = logger;

            // Loads the current settings before subscribing, so _configs is set before any poll
            // can run.
            UpdateConfigs(settingOptionsMonitor.CurrentValue);
            _settingsSub = settingOptionsMonitor.OnChange(UpdateConfigs);
        }

        // --------------------------------------------------
        // Configuration
        // --------------------------------------------------

        private void UpdateConfigs(SettingsModel s)
        {
            // Keeps only enabled sources, ordered by SourceConfigId; with none enabled,
            // PollAllAsync returns an empty dictionary.
            _configs = s.AnypointMQs
                .Where(c => c.Enabled)
                .OrderBy(c => c.SourceConfigId)
                .ToList();
        }

        // --------------------------------------------------
        // PUBLIC API
        // --------------------------------------------------

        public async Task<Dictionary<Guid, IReadOnlyList<AnypointMqMessage>>>
            PollAllAsync(CancellationToken ct)
        {
            var result = new Dictionary<Guid, IReadOnlyList<AnypointMqMessage>>();

            // Each configuration's poll starts without waiting for the others. Connected-app
            // sources send ClientId/ClientSecret and the rest send Username/Password. The batch
            // size scales with consumers: 3 ActiveConsumers request up to 30 messages.
            var tasks = _configs.Select(async cfg =>
            {
                var messages = await PollAsync(
                    queue: cfg.Queue,
                    clientId: cfg.UseConnectedApp ? cfg.ClientId : cfg.Username,
                    clientSecret: cfg.UseConnectedApp ? cfg.ClientSecret : cfg.Password,
                    organizationId: cfg.OrganizationId,
                    regionId: cfg.RegionId,
                    isEuPanel: cfg.IsEuPanel,
                    max: cfg.ActiveConsumers * 10,
                    timeoutMs: 10_000,
                    ct: ct);

                return (cfg.SourceConfigId, messages);
            });

            // WhenAll waits for every poll; if any poll fails, its exception surfaces here and no
            // partial dictionary is returned.
            var polled = await Task.WhenAll(tasks);

            // Indexer assignment means a repeated SourceConfigId keeps the last batch instead of
            // throwing.
            foreach (var (configId, messages) in polled)
                result[configId] = messages;

            return result;
        }

        // --------------------------------------------------
        // LOW-LEVEL API (used internally)
        // --------------------------------------------------

        public async Task<IReadOnlyList<AnypointMqMessage>> PollAsync(
            string queue,
            string clientId,
            string clientSecret,
            string? organizationId,
            string? regionId,
            bool isEuPanel,
            int max,
            int timeoutMs,
            CancellationToken ct)
        {
            // EU-panel sources use the eu1 host. The region id fills the {0} placeholder, and a
            // null region formats as an empty string.
            var baseUris = isEuPanel
                ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/"
                : "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

            var baseUri = new Uri(
                String.Format(baseUris, regionId),
                UriKind.Absolute);

            // The base address ends in a slash, so the relative path is appended after api/v1
            // rather than replacing its last segment.
            var uri = new Uri(baseUri, $"queues/{queue}/messages/consumers");

            using var req = new HttpRequestMessage(HttpMethod.Post, uri);
            req.Headers.Add("x-organization-id", organizationId);

            req.Content = JsonContent.Create(new
            {
                clientId,
                clientSecret,
                max,
                timeoutMs
            });

            using var res = await _client.SendAsync(req, ct);
            // A non-success status throws here, before the body is read.
            res.EnsureSuccessStatusCode();

            var payload = await res.Content
                .ReadFromJsonAsync<PollMessagesResponse>(ct);

            // A missing or null body yields an empty list, so callers never receive null.
            return payload?.Messages ?? new List<AnypointMqMessage>();
        }

        public async Task AckAsync(
         string messageId,
         string lockId,
         string organizationId,
         string? regionId,
         bool isEuPanel,
         CancellationToken ct)
        {
            var baseUris = isEuPanel
                ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/"
                : "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

            var baseUri = new Uri(
                String.Format(baseUris, regionId),
                UriKind.Absolute);
            var uri = new Uri(baseUri, "messages/ack");

            using var req = new HttpRequestMessage(HttpMethod.Post, uri);
            // The ack must target the same organization and region the message was polled from, or
            // the lock id will not match.
            req.Headers.Add("x-organization-id", organizationId);

            req.Content = JsonContent.Create(new
            {
                messageId = messageId,
                lockId = lockId
            });

            using var res = await _client.SendAsync(req, ct);
            res.EnsureSuccessStatusCode();
        }

        public async Task SendToDlqAsync(
            string queue,
            string body,
            string organizationId,
            string? regionId,
            bool isEuPanel,
            CancellationToken ct)
        {
            var baseUris = isEuPanel
                ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/"
                : "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

            var baseUri = new Uri(
                String.Format(baseUris, regionId),
                UriKind.Absolute);

            var uri = new Uri(baseUri, $"queues/{queue}/messages");

            using var req = new HttpRequestMessage(HttpMethod.Post, uri);
            req.Headers.Add("x-organization-id", organizationId);

            // The message is wrapped in a one-element messages array; the body is sent as given,
            // with no other message properties.
            req.Content = JsonContent.Create(new
            {
                messages = new[]
                {
                    new { body }
                }
            });

            using var res = await _client.SendAsync(req, ct);
            res.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            _settingsSub?.Dispose();
        }
    }
}
