using System.Collections.Concurrent;
using System.Net.Http.Json;
using Gallerel.Agent.NonEvents.Models.Settings;

using Newtonsoft.Json;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// OAuth token response model.
/// </summary>
internal class OAuthTokenResponse
{
  /// <summary>
  /// Gets or sets the access token.
  /// </summary>
  [JsonProperty("access_token")]
  public string AccessToken { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the token type.
  /// </summary>
  [JsonProperty("token_type")]
  public string TokenType { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the expiration time in seconds.
  /// </summary>
  [JsonProperty("expires_in")]
  public int ExpiresIn { get; set; }
}

/// <summary>
/// OAuth 2.0 token service with caching and automatic refresh based on token expiry.
/// </summary>
/// <param name="logger">
/// Logger instance for logging information and errors.
/// </param>
/// <param name="httpClientFactory">
/// The correct way to create HTTP clients, using a factory.
/// </param>
/// <param name="timeProvider">
/// Injectable clock. Defaults to <see cref="TimeProvider.System"/>.
/// </param>
/// <remarks>
/// Gating is per cache key: several datasources may use different authorisation servers, and a
/// slow or failing token acquisition for one must not block the others. Tokens are only
/// fetched when a caller asks for them; the maximum life span bounds how long one is cached.
/// </remarks>
public class OAuthTokenService(ILogger<OAuthTokenService> logger, IHttpClientFactory httpClientFactory, TimeProvider? timeProvider = null)
  : IOAuthTokenService
{
  /// <summary>
  /// Named HTTP client used for OAuth 2.0 token acquisition.
  /// </summary>
  public const string HttpClientName = "OAuthToken";

  private readonly ILogger<OAuthTokenService> _logger = logger;
  private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
  private readonly TimeProvider _time = timeProvider ?? TimeProvider.System;
  /// <summary>
  /// Guarded by _lock; every read and write of this dictionary and of _generation happens inside
  /// it.
  /// </summary>
  private readonly Dictionary<string, (string Token, DateTime ExpiryUtc)> _tokenCache = [];
  private readonly Lock _lock = new();
  /// <summary>
  /// One gate per cache key, created on first use and never removed, so the number of gates grows
  /// with the number of distinct keys seen.
  /// </summary>
  private readonly ConcurrentDictionary<string, SemaphoreSlim> _fetchGates = new();
  private int _generation;

  /// <summary>Safety margin subtracted from <c>expires_in</c>.</summary>
  private const int ExpiryBufferSeconds = 60;

  /// <summary>
  /// Longest any token is cached, regardless of <c>expires_in</c>.
  /// </summary>
  private const int MaxCacheLifetimeSeconds = 300;

  /// <summary>
  /// Gets an access token, acquiring and caching it when needed.
  /// </summary>
  /// <param name="settings">
  /// OAuth 2.0 settings for token acquisition.
  /// </param>
  /// <param name="cancellationToken">
  /// Cancellation token.
  /// </param>
  /// <returns>
  /// A task that represents the asynchronous operation. The task result contains the access token.
  /// </returns>
  public async Task<string> GetAccessTokenAsync(OAuthSettings settings, CancellationToken cancellationToken = default)
  {
    var cacheKey = CacheKey(settings);

    if (TryGetCachedToken(cacheKey, out var cachedToken))
    {
      return cachedToken;
    }

    // One fetch per authorisation server. Four concurrent requests against a cold cache must
    // not mean four token acquisitions.
    var gate = _fetchGates.GetOrAdd(cacheKey, _ => new SemaphoreSlim(1, 1));

    // Cancellation while waiting throws before the try, so Release is never called for a gate this
    // caller did not enter.
    await gate.WaitAsync(cancellationToken);

    try
    {
      // Re-checked inside the gate: a caller that waited here while another fetched finds the
      // fresh token and returns without a second request.
      if (TryGetCachedToken(cacheKey, out cachedToken))
      {
        return cachedToken;
      }

      // The generation is read before the request is sent, so any InvalidateAll during the request
      // makes it differ and the fetched token is discarded rather than cached.
      int generationAtFetch;

      using (_lock.EnterScope())
      {
        generationAtFetch = _generation;
      }

      var tokenResponse = await RequestNewTokenAsync(settings, cancellationToken);

      var lifetimeSeconds = CacheLifetimeSeconds(tokenResponse, settings);
      var entry = (
        tokenResponse.AccessToken,
        _time.GetUtcNow().UtcDateTime.AddSeconds(lifetimeSeconds));

      using (_lock.EnterScope())
      {
        // An invalidation happened while this fetch was in flight; caching the token now
        // would bring back what the invalidation was clearing.
        if (_generation == generationAtFetch)
        {
          _tokenCache[cacheKey] = entry;
        }
      }

      // When an invalidation discarded the entry, the token is still returned to this caller; only
      // caching is skipped.
      _logger.LogDebug("OAuth token acquired from {TokenUrl} (expires in {ExpiresIn}s)", settings.TokenUrl, tokenResponse.ExpiresIn);

      return tokenResponse.AccessToken;
    }
    finally
    {
      // Released on every path, including a failed or cancelled request, so a failure does not
      // leave the key gated for later callers.
      gate.Release();
    }
  }

  /// <summary>
  /// How long a token may be cached. Holds comfortably inside the declared expiry; when the
  /// authorisation server declares none, the maximum life span is used.
  /// </summary>
  private int CacheLifetimeSeconds(OAuthTokenResponse tokenResponse, OAuthSettings settings)
  {
    if (tokenResponse.ExpiresIn > ExpiryBufferSeconds)
    {
      // Example: expires_in 3600 gives min(3540, 300) = 300 seconds; expires_in 200 gives 140
      // seconds.
      return Math.Min(tokenResponse.ExpiresIn - ExpiryBufferSeconds, MaxCacheLifetimeSeconds);
    }

    // Between 1 and 60 seconds the margin would leave nothing, so the declared lifetime is used
    // unchanged; expires_in 30 caches for 30 seconds.
    if (tokenResponse.ExpiresIn > 0)
    {
      return tokenResponse.ExpiresIn;
    }

    // A missing or zero expires_in deserialises as 0, and a negative value also lands here.
    _logger.LogWarning("The token response from {TokenUrl} declared no expires_in; caching the token for {Seconds}s.",
      settings.TokenUrl, MaxCacheLifetimeSeconds);

    return MaxCacheLifetimeSeconds;
  }

  /// <summary>
  /// Cache hit check. Only an unexpired cached token is a hit.
  /// </summary>
  /// <param name="cacheKey">Cache key.</param>
  /// <param name="token">Token output.</param>
  /// <returns><c>true</c> when an unexpired token was found.</returns>
  private bool TryGetCachedToken(string cacheKey, out string token)
  {
    using (_lock.EnterScope())
    {
      // The expiry is compared against the injected clock, so tests can move time to expire
      // entries.
      if (_tokenCache.TryGetValue(cacheKey, out var cached) && cached.ExpiryUtc > _time.GetUtcNow().UtcDateTime)
      {
        token = cached.Token;
        return true;
      }
    }

    token = string.Empty;
    return false;
  }

  /// <summary>
  /// Drops every cached token and invalidates any fetch in flight.
  /// </summary>
  /// <remarks>
  /// Bumping the generation makes a fetch that is still in flight skip caching its token;
  /// the next request re-fetches.
  /// </remarks>
  public void InvalidateAll()
  {
    int cleared;

    using (_lock.EnterScope())
    {
      // Counted before Clear so the log reports how many entries were dropped.
      cleared = _tokenCache.Count;
      _tokenCache.Clear();
      // Cleared and bumped under one lock, so a fetch cannot store its token between the clear and
      // the bump.
      _generation++;
    }

    if (cleared > 0)
    {
      _logger.LogDebug("Cleared {Count} cached OAuth token(s)", cleared);
    }
  }

  /// <summary>
  /// Drops the cached token for an Authorization Server, but only if <paramref name="rejectedToken"/>
  /// is still the one cached.
  /// </summary>
  /// <param name="settings">
  /// OAuth 2.0 settings.
  /// </param>
  /// <param name="rejectedToken">
  /// The token that was just rejected.
  /// </param>
  /// <remarks>
  /// A token another request fetched in the meantime is never taken down by a late rejection
  /// of its predecessor. The following request re-fills the cache through the same
  /// single-flight gate as the first use.
  /// </remarks>
  public void Invalidate(OAuthSettings settings, string rejectedToken)
  {
    var cacheKey = CacheKey(settings);
    var removed = false;

    using (_lock.EnterScope())
    {
      // Comparing tokens keeps a late rejection of an older token from dropping the newer one
      // another request already cached.
      if (_tokenCache.TryGetValue(cacheKey, out var cached) && cached.Token == rejectedToken)
      {
        _tokenCache.Remove(cacheKey);
        removed = true;
      }
    }

    if (removed)
    {
      _logger.LogDebug("Dropped the rejected OAuth token for {TokenUrl}", settings.TokenUrl);
    }
  }

  /// <summary>
  /// Single source of truth for the token cache key, shared by
  /// <see cref="GetAccessTokenAsync"/> and <see cref="Invalidate"/>. The two must agree,
  /// because a <c>Remove</c> against a key nobody inserted under is silent.
  /// </summary>
  /// <remarks>
  /// <see cref="OAuthSettings.TokenUrl"/>, <see cref="OAuthSettings.ClientId"/> and
  /// <see cref="OAuthSettings.Scope"/> identify the Authorization Server; the client secret
  /// is deliberately left out of the key.
  /// </remarks>
  private static string CacheKey(OAuthSettings settings) =>
    $"{settings.TokenUrl}|{settings.ClientId}|{settings.Scope}";

  /// <summary>
  /// Requests a new access token from the OAuth 2.0 server.
  /// </summary>
  /// <param name="settings">
  /// OAuth 2.0 settings.
  /// </param>
  /// <param name="cancellationToken">
  /// Cancellation token.
  /// </param>
  /// <returns>
  /// A task that represents the asynchronous operation. The task result contains the token response.
  /// </returns>
  /// <exception cref="UnauthorizedAccessException">
  /// The token request failed or the response carried no usable token.
  /// </exception>
  private async Task<OAuthTokenResponse> RequestNewTokenAsync(OAuthSettings settings, CancellationToken cancellationToken)
  {
    var httpClient = _httpClientFactory.CreateClient(HttpClientName);

    var requestContent = new List<KeyValuePair<string, string>>(3)
    {
      new("grant_type", "client_credentials"),
      new("client_id", settings.ClientId ?? string.Empty),
      new("client_secret", settings.ClientSecret?.ToString() ?? string.Empty)
    };

    // Scope is sent only when it has visible text; blank or whitespace scope is left off the
    // request.
    if (!string.IsNullOrWhiteSpace(settings.Scope))
    {
      requestContent.Add(new KeyValuePair<string, string>("scope", settings.Scope));
    }

    var content = new FormUrlEncodedContent(requestContent);

    var response = await httpClient.PostAsync(settings.TokenUrl, content, cancellationToken);

    if (!response.IsSuccessStatusCode)
    {
      var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);

      // Log the full response body so the actual Authorization Server message is visible;
      // a bare HTTP status hides the cause.
      _logger.LogError(
        "OAuth token request failed. Status: {StatusCode}. TokenUrl: {TokenUrl}. Response: {Response}",
        response.StatusCode,
        settings.TokenUrl,
        errorContent);

      // Non-success responses surface as UnauthorizedAccessException, so nothing is cached and the
      // next caller retries through the gate.
      throw new UnauthorizedAccessException($"Failed to acquire OAuth token from '{settings.TokenUrl}'. HTTP {(int)response.StatusCode}: {response.ReasonPhrase}");
    }

    var json = await response.Content.ReadAsStringAsync(cancellationToken);
    // A JSON null body deserialises to null and is reported as a parse failure.
    var tokenResponse = JsonConvert.DeserializeObject<OAuthTokenResponse>(json)
      ?? throw new UnauthorizedAccessException($"Failed to parse the OAuth token response from '{settings.TokenUrl}'.");

    // A 2xx carrying no access_token is refused so that a malformed response is not cached.
    if (string.IsNullOrWhiteSpace(tokenResponse.AccessToken))
    {
      _logger.LogError(
        "The OAuth token response from {TokenUrl} carried no access_token. Response: {Response}",
        settings.TokenUrl, json);

      throw new UnauthorizedAccessException($"The OAuth token response from '{settings.TokenUrl}' carried no access token.");
    }

    return tokenResponse;
  }
}
