/*
 * Stores and fetches the protected settings document through the Gallerel Web API. The constructor
 * reads the API base URL (HTTPS key first, then HTTP) and a non-empty GUID from configuration,
 * throws if either is missing, and builds one fixed per-agent URI. PersistAsync sends the document
 * with PUT under a process-wide lock and, after a success, calls RemoteSettingsRefresh.Trigger
 * with the agent id. ReadPersistedAsync uses GET and returns null on 404. Both attach a bearer
 * token when a token provider was injected.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using System.Net.Http.Headers;
using System.Text;

namespace Gallerel.Libraries.SettingsProtection
{
  public class SaveProtectedSettingsToApiService : SaveProtectedSettingsToFileServiceBase
  {
    public const string UniqueIdKey = "UniqueId";
    public const string WebApiHttpsEndpointKey = "services:gallerel-webapicore:https:0";
    public const string WebApiHttpEndpointKey = "services:gallerel-webapicore:http:0";

    /// <summary>
    /// Static, so every instance in the process shares this lock and concurrent PUTs are
    /// serialized, not only calls on one object.
    /// </summary>
    private static readonly SemaphoreSlim _writeLock = new(1, 1);
    /// <summary>
    /// One client shared by all instances; pooled connections are recycled after five minutes, so a
    /// changed DNS address for the API is eventually used, and each request gives up after 30
    /// seconds.
    /// </summary>
    private static readonly HttpClient _httpClient = new(new SocketsHttpHandler
    {
      PooledConnectionLifetime = TimeSpan.FromMinutes(5),
    })
    {
      Timeout = TimeSpan.FromSeconds(30),
    };

    private readonly ILogger<SaveProtectedSettingsToApiService> _logger;
    private readonly Guid _uniqueId;
    private readonly Uri _requestUri;
    private readonly IApiAccessTokenProvider _accessTokenProvider;

    /// <summary>
    /// The token provider is optional; when it is null, requests are sent without an Authorization
    /// header.
    /// </summary>
    public SaveProtectedSettingsToApiService(
      SecretManager secretManager,
      ILogger<SaveProtectedSettingsToApiService> logger,
      IConfiguration configuration,
      IServiceScopeFactory serviceScopeFactory,
      IApiAccessTokenProvider accessTokenProvider = null)
      : base(secretManager, logger, serviceScopeFactory)
    {
      _logger = logger;
      _accessTokenProvider = accessTokenProvider;

      var webApiUrl = GetWebApiUrl(configuration);

      if (webApiUrl is null)
      {
        throw new InvalidOperationException($"No Gallerel Web API endpoint found in configuration. Expected a URL in '{WebApiHttpsEndpointKey}' or '{WebApiHttpEndpointKey}'.");
      }

      if (!TryGetUniqueId(configuration, out _uniqueId))
      {
        throw new InvalidOperationException($"No agent id found in configuration. Expected a non-empty GUID in '{UniqueIdKey}'.");
      }

      var suffix = webApiUrl.EndsWith('/') ? string.Empty : "/";
      _requestUri = new Uri($"{webApiUrl}{suffix}api/AgentConfigurations/{_uniqueId:D}");
    }

    /// <summary>
    /// Checks the two settings the constructor requires without throwing, so a caller can test for
    /// them before choosing this service.
    /// </summary>
    public static bool IsConfigured(IConfiguration configuration) =>
      GetWebApiUrl(configuration) is not null && TryGetUniqueId(configuration, out _);

    /// <summary>
    /// Whitespace-only values count as missing, and the HTTPS key wins whenever it holds any
    /// non-blank value.
    /// </summary>
    private static string GetWebApiUrl(IConfiguration configuration)
    {
      var webApiUrl = configuration[WebApiHttpsEndpointKey];

      if (string.IsNullOrWhiteSpace(webApiUrl))
      {
        webApiUrl = configuration[WebApiHttpEndpointKey];
      }

      return string.IsNullOrWhiteSpace(webApiUrl) ? null : webApiUrl;
    }

    /// <summary>
    /// Missing or unparsable text fails, and so does Guid.Empty.
    /// </summary>
    private static bool TryGetUniqueId(IConfiguration configuration, out Guid uniqueId) =>
      Guid.TryParse(configuration[UniqueIdKey], out uniqueId) && uniqueId != Guid.Empty;

    /// <summary>
    /// A null or blank token leaves the request without authentication instead of failing.
    /// </summary>
    private async Task AuthorizeAsync(HttpRequestMessage request)
    {
      if (_accessTokenProvider is null)
      {
        return;
      }

      var token = await _accessTokenProvider.GetAccessTokenAsync();

      if (!string.IsNullOrWhiteSpace(token))
      {
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
      }
    }

    protected override async Task PersistAsync(string protectedSettings)
    {
      await _writeLock.WaitAsync();

      try
      {
        // The raw protected document is sent as is, without a BOM.
        using var content = new StringContent(protectedSettings, new UTF8Encoding(false, true), "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Put, _requestUri)
        {
          Content = content,
        };

        await AuthorizeAsync(request);

        // SendAsync does not throw for error statuses, so the status is checked below; timeouts
        // and network errors do throw, and the finally block still releases the lock.
        using var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
        {
          var detail = await response.Content.ReadAsStringAsync();
          throw new HttpRequestException($"The Gallerel Web API rejected the agent configuration document. PUT {_requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {detail}");
        }

        _logger.LogDebug("Saved the agent configuration document with PUT {RequestUri} ({StatusCode}).", _requestUri, (int)response.StatusCode);

        // Reached only after a successful PUT, so a rejected save never triggers a refresh.
        RemoteSettingsRefresh.Trigger(_uniqueId);
      }
      finally
      {
        _writeLock.Release();
      }
    }

    /// <summary>
    /// Unlike PersistAsync, this takes no lock, so a read can overlap a write that is still in
    /// progress.
    /// </summary>
    public override async Task<string> ReadPersistedAsync()
    {
      using var request = new HttpRequestMessage(HttpMethod.Get, _requestUri);

      await AuthorizeAsync(request);

      using var response = await _httpClient.SendAsync(request);

      // A 404 means nothing has been saved yet, and null is returned, the same result the file
      // service gives for a missing file.
      if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
      {
        // No agent configuration document exists yet.
        return null;
      }

      if (!response.IsSuccessStatusCode)
      {
        var detail = await response.Content.ReadAsStringAsync();
        throw new HttpRequestException($"Could not read the agent configuration document. GET {_requestUri} returned {(int)response.StatusCode} ({response.StatusCode}): {detail}");
      }

      return await response.Content.ReadAsStringAsync();
    }
  }
}
