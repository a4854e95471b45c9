using System.Net;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// Persists the agent's protected settings document to the remote Gallerel agent configuration API instead of
    /// directly to a local file. The document is saved with <c>PUT /api/AgentConfigurations/{uniqueId}</c> and read
    /// back with <c>GET /api/AgentConfigurations/{uniqueId}</c>.
    /// <para>
    /// The service requires a Gallerel API URL (<c>services:gallerel-webapicore:https:0</c> or
    /// <c>services:gallerel-webapicore:http:0</c>) and the agent unique id (<c>UniqueId</c>) in the host configuration.
    /// </para>
    /// </summary>
    public class SaveProtectedSettingsToApiService : SaveProtectedSettingsToFileServiceBase
    {
        /// <summary>
        /// Configuration key for the agent unique id.
        /// </summary>
        public const string UniqueIdKey = "UniqueId";

        /// <summary>Configuration key for the Gallerel Web API endpoint (.NET Aspire over HTTPS).</summary>
        public const string WebApiHttpsEndpointKey = "services:gallerel-webapicore:https:0";

        /// <summary>Configuration key for the Gallerel Web API endpoint (.NET Aspire over HTTP).</summary>
        public const string WebApiHttpEndpointKey = "services:gallerel-webapicore:http:0";

        /// <summary>
        /// A single static lock spans every instance, so two services in one process never
        /// interleave their PUTs to the document.
        /// </summary>
        private static readonly SemaphoreSlim _writeLock = new(initialCount: 1, maxCount: 1);

        // Shared, long-lived HttpClient. The limited pooled connection lifetime lets DNS changes be honoured.
        private static readonly HttpClient _httpClient = new(new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        })
        {
            // A request still pending after 30 seconds fails with a TaskCanceledException rather
            // than hanging the caller.
            Timeout = TimeSpan.FromSeconds(30),
        };

        private readonly ILogger<SaveProtectedSettingsToApiService> _logger;
        private readonly Guid _uniqueId;
        private readonly Uri _requestUri;
        private readonly IApiAccessTokenProvider? _accessTokenProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveProtectedSettingsToApiService"/> class.
        /// </summary>
        /// <param name="secretManager">The secret manager used to protect and decrypt settings.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="configuration">The host configuration containing the Gallerel Web API endpoint and agent id.</param>
        /// <param name="serviceScopeFactory">Creates a service scope used to resolve host services lazily.</param>
        /// <param name="accessTokenProvider">Provides the API access token used when the agent API is secured.</param>
        /// <exception cref="InvalidOperationException">The Gallerel Web API endpoint or the agent id is missing.</exception>
        public SaveProtectedSettingsToApiService(
            SecretManager secretManager,
            ILogger<SaveProtectedSettingsToApiService> logger,
            IConfiguration configuration,
            IServiceScopeFactory serviceScopeFactory,
            IApiAccessTokenProvider? accessTokenProvider = null)
            : base(secretManager, logger, serviceScopeFactory)
        {
            _logger = logger;
            _accessTokenProvider = accessTokenProvider;

            // The HTTPS endpoint takes precedence; the HTTP one is used only when the HTTPS key is
            // missing or whitespace.
            var webApiUrl = GetWebApiUrl(configuration) ?? throw new InvalidOperationException(
                $"No Gallerel Web API endpoint found in configuration. Expected a URL in '{WebApiHttpsEndpointKey}' or '{WebApiHttpEndpointKey}'.");

            // An unparsable id and the empty GUID are both refused, so the request URI never names
            // an all-zero agent.
            if (!TryGetUniqueId(configuration, out _uniqueId))
            {
                throw new InvalidOperationException(
                    $"No agent id found in configuration. Expected a non-empty GUID in '{UniqueIdKey}'.");
            }

            var baseUrl = webApiUrl.EndsWith('/') ? string.Empty : "/";
            // The "D" format writes the id as 32 hex digits in hyphenated groups without braces,
            // matching the route segment.
            _requestUri = new Uri($"{webApiUrl}{baseUrl}api/AgentConfigurations/{_uniqueId:D}");
        }

        /// <summary>
        /// Determines whether the host configuration contains everything needed to persist settings to the Gallerel
        /// API: the Gallerel Web API endpoint and the agent unique id.
        /// </summary>
        /// <param name="configuration">The host configuration.</param>
        /// <returns><c>true</c> when the agent is configured to use the API-based settings store; otherwise <c>false</c>.</returns>
        public static bool IsConfigured(IConfiguration configuration)
        {
            // Applies the same checks as the constructor, so a true result means construction will
            // not throw for missing settings.
            return GetWebApiUrl(configuration) != null && TryGetUniqueId(configuration, out _);
        }

        private static string? GetWebApiUrl(IConfiguration configuration)
        {
            var url = configuration[WebApiHttpsEndpointKey];

            if (string.IsNullOrWhiteSpace(url))
            {
                url = configuration[WebApiHttpEndpointKey];
            }

            return string.IsNullOrWhiteSpace(url) ? null : url;
        }

        private static bool TryGetUniqueId(IConfiguration configuration, out Guid uniqueId)
        {
            // A missing key gives null, which TryParse rejects, so absent and malformed ids are
            // treated alike.
            return Guid.TryParse(configuration[UniqueIdKey], out uniqueId) && uniqueId != Guid.Empty;
        }

        private async Task AuthorizeAsync(HttpRequestMessage request)
        {
            // Without a provider, requests go out unauthenticated; this is the unsecured API case.
            if (_accessTokenProvider is null)
            {
                return;
            }

            var accessToken = await _accessTokenProvider.GetAccessTokenAsync().ConfigureAwait(false);

            // A blank token leaves the request without an Authorization header instead of sending
            // an empty bearer value.
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            }
        }

        /// <summary>
        /// Saves the protected settings document to the remote agent configuration API (PUT).
        /// </summary>
        /// <param name="protectedSettings">The protected settings JSON to be persisted.</param>
        protected override async Task PersistAsync(string protectedSettings)
        {
            // The lock is taken before the request is built and released in finally, so a failed
            // PUT never leaves it held.
            await _writeLock.WaitAsync().ConfigureAwait(false);

            try
            {
                // No byte order mark is emitted, so the JSON body starts with its first character;
                // invalid surrogates throw instead of being replaced.
                using var content = new StringContent(protectedSettings, new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true), "application/json");
                using var request = new HttpRequestMessage(HttpMethod.Put, _requestUri) { Content = content };
                await AuthorizeAsync(request).ConfigureAwait(false);
                using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

                // The response body is put in the exception so the server's rejection reason
                // reaches the caller.
                if (!response.IsSuccessStatusCode)
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new HttpRequestException(
                        $"The Gallerel Web API rejected the agent configuration document. PUT {_requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {body}");
                }

                _logger.LogDebug("Saved the agent configuration document with PUT {RequestUri} ({StatusCode}).", _requestUri, (int)response.StatusCode);

                // Other readers are signalled only after the API accepted the document, never
                // after a failed PUT.
                RemoteSettingsRefresh.Trigger(_uniqueId);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>
        /// Reads the currently persisted protected settings document from the remote agent configuration API (GET).
        /// </summary>
        /// <returns>The persisted settings content, or <c>null</c> when no document exists yet.</returns>
        public override async Task<string?> ReadPersistedAsync()
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, _requestUri);
            await AuthorizeAsync(request).ConfigureAwait(false);
            using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

            // 404 means no document has been stored yet and is reported as null rather than as an
            // error.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new HttpRequestException(
                    $"Could not read the agent configuration document. GET {_requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {body}");
            }

            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}
