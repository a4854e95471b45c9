using System.Net;
using System.Net.Http.Headers;
using System.Text;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Models;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// An implementation of the <see cref="IProtectedSettings"/> interface that persists the
/// protected settings to the Gallerel Web API as the agent's configuration document, keyed by the
/// agent's <c>UniqueId</c>.
/// </summary>
/// <remarks>
/// The Web API endpoint is resolved from Aspire's service discovery configuration
/// (<c>services:gallerel-webapicore:https:0</c> / <c>services:gallerel-webapicore:http:0</c>).
/// When no endpoint or no unique id is configured, <see cref="IsConfigured"/> returns
/// <see langword="false"/>.
/// </remarks>
public class SaveProtectedSettingsToApiService : SaveProtectedSettingsToFileServiceBase
{
    /// <summary>
    /// The host-agent config key holding the agent's unique id (a GUID). The agent's configuration
    /// document is addressed by it: <c>PUT/GET /api/AgentConfigurations/{uniqueId}</c>.
    /// </summary>
    public const string UniqueIdKey = "UniqueId";

    /// <summary>
    /// The HTTPS endpoint URL of the API agents are enrolled with — injected by Aspire service
    /// discovery.
    /// </summary>
    public const string WebApiHttpsEndpointKey = "services:gallerel-webapicore:https:0";
    /// <summary>
    /// The HTTP endpoint URL of the API agents are enrolled with — injected by Aspire service discovery.
    /// </summary>
    public const string WebApiHttpEndpointKey = "services:gallerel-webapicore:http:0";

    // Serializes the writes, so no two instances ever write concurrently.
    private static readonly SemaphoreSlim _writeLock = new(1, 1);
    /// <summary>
    /// One client is shared by every instance so sockets are pooled across calls; the handler's
    /// connection lifetime lets DNS changes of the discovered endpoint take effect.
    /// </summary>
    private static readonly HttpClient _httpClient = CreateHttpClient();

    private readonly ILogger<SaveProtectedSettingsToApiService> _logger;
    private readonly Guid _uniqueId;
    private readonly Uri _requestUri;
    private readonly IApiAccessTokenProvider? _accessTokenProvider;

    /// <summary>
    /// Creates the service.
    /// </summary>
    /// <param name="secretManager">The Secret Manager used to protect and unprotect settings.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="configuration">The host configuration — supplies the Gallerel Web API endpoint
    /// (Aspire service discovery) and the agent's unique id.</param>
    /// <param name="serviceScopeFactory">The service scope factory.</param>
    /// <param name="accessTokenProvider">Optional provider of access tokens for authenticated calls
    /// to the Gallerel Web API. When omitted, requests are sent without an authorization header.</param>
    public SaveProtectedSettingsToApiService(SecretManager secretManager, ILogger<SaveProtectedSettingsToApiService> logger, IConfiguration configuration, IServiceScopeFactory serviceScopeFactory, IApiAccessTokenProvider? accessTokenProvider = null)
        : base(secretManager, logger, serviceScopeFactory)
    {
        this._logger = logger;
        this._accessTokenProvider = accessTokenProvider;

        // The endpoint and the unique id are both required here; callers that may lack them check
        // IsConfigured first instead of catching these exceptions.
        var webApiUrl = GetWebApiUrl(configuration);
        if (webApiUrl is null)
        {
            throw new InvalidOperationException(
                $"No Gallerel Web API endpoint found in configuration. Expected a URL in '{WebApiHttpsEndpointKey}' or '{WebApiHttpEndpointKey}'.");
        }

        // Guid.Empty is rejected as well as unparsable text, so every instance addresses a real
        // agent document.
        if (!TryGetUniqueId(configuration, out this._uniqueId))
        {
            throw new InvalidOperationException(
                $"No agent id found in configuration. Expected a non-empty GUID in '{UniqueIdKey}'.");
        }

        var slash = webApiUrl.EndsWith('/') ? string.Empty : "/";
        // The "D" format gives the hyphenated 36-character form, matching the id the bootstrap
        // uses for the same document.
        this._requestUri = new Uri($"{webApiUrl}{slash}api/AgentConfigurations/{this._uniqueId:D}");
    }

    /// <summary>
    /// Returns <see langword="true"/> when the host configuration carries both the Gallerel Web API
    /// endpoint (Aspire service discovery) and the agent's unique id.
    /// </summary>
    /// <param name="configuration">The host configuration.</param>
    public static bool IsConfigured(IConfiguration configuration) =>
        GetWebApiUrl(configuration) is not null
        && TryGetUniqueId(configuration, out _);

    /// <summary>
    /// Resolves the Gallerel Web API endpoint the agent is enrolled with. Prefers the HTTPS
    /// endpoint injected by Aspire service discovery, falling back to the HTTP endpoint.
    /// </summary>
    private static string? GetWebApiUrl(IConfiguration configuration)
    {
        var endpoint = configuration[WebApiHttpsEndpointKey];
        if (string.IsNullOrWhiteSpace(endpoint))
        {
            endpoint = configuration[WebApiHttpEndpointKey];
        }

        return string.IsNullOrWhiteSpace(endpoint) ? null : endpoint;
    }

    /// <summary>
    /// Resolves the agent's unique id from the host configuration. Returns <see langword="false"/>
    /// when it is missing or not a non-empty GUID.
    /// </summary>
    private static bool TryGetUniqueId(IConfiguration configuration, out Guid uniqueId)
    {
        // Missing keys yield null, which TryParse rejects, so absent and malformed ids are treated
        // alike.
        return Guid.TryParse(configuration[UniqueIdKey], out uniqueId) && uniqueId != Guid.Empty;
    }

    private async Task AuthorizeAsync(HttpRequestMessage request)
    {
        if (this._accessTokenProvider is null)
        {
            return;
        }

        // A blank token leaves the request unauthenticated rather than sending an empty Bearer
        // header.
        var accessToken = await this._accessTokenProvider.GetAccessTokenAsync();
        if (!string.IsNullOrWhiteSpace(accessToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Stores the protected settings document with <c>PUT /api/AgentConfigurations/{uniqueId}</c>
    /// and throws an <see cref="HttpRequestException"/> on any unsuccessful response status code.
    /// On success the in-process agent is signalled to refresh its configuration.
    /// </remarks>
    protected override async Task PersistAsync(string protectedSettings)
    {
        // The lock is static, so PUTs from all instances in the process are serialized, not just
        // those of this instance.
        await _writeLock.WaitAsync();

        try
        {
            // No byte-order mark is emitted, and invalid UTF-16 in the settings throws instead of
            // being silently replaced.
            using var content = new StringContent(protectedSettings, new UTF8Encoding(false, true), "application/json");
            using var request = new HttpRequestMessage(HttpMethod.Put, this._requestUri) { Content = content };
            await AuthorizeAsync(request);
            using var response = await _httpClient.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                // The response body is included in the exception so the server's rejection reason
                // reaches the log.
                var body = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException(
                    $"The Gallerel Web API rejected the agent configuration document. PUT {this._requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {body}");
            }

            this._logger.LogDebug("Saved the agent configuration document with PUT {RequestUri} ({StatusCode}).", this._requestUri, (int)response.StatusCode);

            // Notify the in-process agent so it refreshes its configuration.
            RemoteSettingsRefresh.Trigger(this._uniqueId);
        }
        finally
        {
            // Released in finally so a failed or throwing PUT never leaves later writers blocked.
            _writeLock.Release();
        }
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Retrieves the protected settings document with <c>GET /api/AgentConfigurations/{uniqueId}</c>
    /// and treats <c>404 Not Found</c> as absent. Any other unsuccessful response status code throws
    /// an <see cref="HttpRequestException"/>.
    /// </remarks>
    public override async Task<string?> ReadPersistedAsync()
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, this._requestUri);
        await AuthorizeAsync(request);
        using var response = await _httpClient.SendAsync(request);

        // Not Found means no document yet and is reported as null, letting callers seed one
        // instead of failing.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync();
            throw new HttpRequestException(
                $"Could not read the agent configuration document. GET {this._requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {body}");
        }

        // A successful response is returned as raw text; parsing and unprotecting are left to the
        // caller.
        var json = await response.Content.ReadAsStringAsync();
        return json;
    }

    /// <summary>
    /// Creates the pooled HTTP client used to call the Gallerel Web API.
    /// </summary>
    private static HttpClient CreateHttpClient()
    {
        var client = new HttpClient(new SocketsHttpHandler
        {
            // Rotate pooled connections periodically.
            PooledConnectionLifetime = TimeSpan.FromMinutes(5)
        });

        // Bounds each call to 30 seconds so a hung service cannot hold the write lock
        // indefinitely.
        client.Timeout = TimeSpan.FromSeconds(30);
        return client;
    }
}
