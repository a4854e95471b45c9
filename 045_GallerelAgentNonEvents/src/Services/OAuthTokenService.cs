/*
 * Hands out OAuth client-credentials access tokens and caches each one per token URL, client ID
 * and scope. A lookup first checks the cache. On a miss it takes a per-key semaphore and checks
 * the cache again. It then posts a form to the token endpoint and stores the result with a
 * lifetime derived from expires_in. The token dictionary and a generation counter are shared
 * state, read and written only under one lock. InvalidateAll clears the cache and bumps the
 * counter, so any fetch already in flight skips caching its result. Invalidate removes an entry
 * only if it still holds the rejected token.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using System.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Holds the token endpoint's JSON body. Absent fields leave empty strings and an ExpiresIn of 0,
/// and CacheLifetimeSeconds treats that 0 as a missing expiry.
/// </summary>
internal class OAuthTokenResponse
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; } = string.Empty;

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("token_type")]
    public string TokenType { get; set; } = string.Empty;
}

/// <summary>
///     Acquires OAuth 2.0 Client Credentials access tokens from OAuth token endpoints
///     and caches them until shortly before expiry.
/// </summary>
/// <remarks>
///     Tokens are cached per distinct token URL, client ID and scope combination, so two
///     views authenticating against the same application registration share one token.
///     Expiry is renewed proactively <see cref="ExpiryBufferSeconds"/> ahead of the
///     Authorization Server's <c>expires_in</c>.
/// </remarks>
public class OAuthTokenService : IOAuthTokenService
{
    public const string HttpClientName = "OAuthToken";
    private readonly ILogger<OAuthTokenService> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly TimeProvider _time;
    /// <summary>
    /// Entries count as valid while ExpiresAtUtc is later than the current UTC time from _time.
    /// This dictionary is touched only inside lock (_lock).
    /// </summary>
    private readonly Dictionary<string, (string Token, DateTime ExpiresAtUtc)> _tokenCache = [];
    private readonly System.Threading.Lock _lock = new();
    /// <summary>
    /// Holds one SemaphoreSlim per cache key. It is created on the first miss for that key and is
    /// never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _fetchGates = new();
    /// <summary>
    /// Only InvalidateAll increments this counter. A fetch compares its snapshot with the current
    /// value to decide whether its token may be cached.
    /// </summary>
    private int _generation;

    public OAuthTokenService(
        ILogger<OAuthTokenService> logger,
        IHttpClientFactory httpClientFactory,
        TimeProvider? timeProvider = null)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        // Any expiry computation and cache check reads time from here, so a supplied TimeProvider
        // fully controls token lifetimes.
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    ///     Seconds subtracted from the Authorization Server's <c>expires_in</c> so a token
    ///     is renewed before it expires.
    /// </summary>
    private const int ExpiryBufferSeconds = 60;

    /// <summary>
    ///     The longest a token is cached, whatever <c>expires_in</c> declares. A token that
    ///     is revoked — a rotated client secret, a disabled application — would otherwise
    ///     keep being served for its whole declared lifetime.
    /// </summary>
    private const int MaxCacheLifetimeSeconds = 5 * 60;

    public async Task<string> GetAccessTokenAsync(OAuthSettings settings, CancellationToken cancellationToken = default)
    {
        var cacheKey = CacheKey(settings);

        if (TryGetCachedToken(cacheKey, out var cachedToken))
        {
            return cachedToken;
        }

        // Single-flight: only one request per token key hits the Authorization
        // Server; concurrent requests wait and then reuse the cached token.
        var gate = _fetchGates.GetOrAdd(cacheKey, static _ => new SemaphoreSlim(1, 1));
        // A cancellation while waiting throws before the try block, so the finally never releases
        // a gate that was not acquired.
        await gate.WaitAsync(cancellationToken);
        try
        {
            // A caller that waited on the gate usually finds the token the previous holder just
            // cached, so it makes no second request.
            if (TryGetCachedToken(cacheKey, out cachedToken))
            {
                return cachedToken;
            }

            int generationAtFetch;
            lock (_lock)
            {
                // The snapshot is taken before the HTTP await, so an InvalidateAll that runs
                // during the request is detected afterwards.
                generationAtFetch = _generation;
            }

            var tokenResponse = await RequestNewTokenAsync(settings, cancellationToken);

            // Renew the token ahead of its expiry, but never cache it longer than
            // MaxCacheLifetimeSeconds: a revoked token must stop being reused.
            var cacheLifetimeSeconds = CacheLifetimeSeconds(tokenResponse, settings);
            // For example, expires_in 3600 gives min(3600 − 60, 300) = 300 seconds from now.
            var expiresAt = _time.GetUtcNow().UtcDateTime.AddSeconds(cacheLifetimeSeconds);

            lock (_lock)
            {
                // Skip caching a token fetched before the cache was cleared: caching the
                // old token AFTER the clear would resurrect it via the cache.
                if (_generation == generationAtFetch)
                {
                    // Overwrites any existing entry for the key, including an expired one.
                    _tokenCache[cacheKey] = (tokenResponse.AccessToken, expiresAt);
                }
            }

            _logger.LogDebug("OAuth token acquired from {TokenUrl} (expires in {ExpiresIn}s)",
                settings.TokenUrl, tokenResponse.ExpiresIn);

            // The token is returned to the caller even when a concurrent clear prevented it from
            // being cached.
            return tokenResponse.AccessToken;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    ///     Resolves how long a freshly acquired access token may be cached for.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Prefer the Authorization Server's <c>expires_in</c>, less
    ///         <see cref="ExpiryBufferSeconds"/> (so the renewal happens proactively, not at
    ///         a rejected request) and capped at <see cref="MaxCacheLifetimeSeconds"/>.
    ///     </para>
    ///     <para>
    ///         An <c>expires_in</c> no longer than the buffer is used as it is. A missing
    ///         <c>expires_in</c> (zero or less) would make every access fetch a new token,
    ///         so fall back to <see cref="MaxCacheLifetimeSeconds"/> and log a warning.
    ///     </para>
    /// </remarks>
    private int CacheLifetimeSeconds(OAuthTokenResponse tokenResponse, OAuthSettings settings)
    {
        // For example, expires_in 90 gives 30 seconds, and expires_in 3600 is capped to 300.
        if (tokenResponse.ExpiresIn > ExpiryBufferSeconds)
        {
            return Math.Min(tokenResponse.ExpiresIn - ExpiryBufferSeconds, MaxCacheLifetimeSeconds);
        }

        if (tokenResponse.ExpiresIn > 0)
        {
            // For example, expires_in 45 is cached for the full 45 seconds with no buffer taken
            // off.
            return tokenResponse.ExpiresIn;
        }

        _logger.LogWarning(
            "The token response from {TokenUrl} declared no expires_in; caching the token for {Seconds}s.",
            settings.TokenUrl, MaxCacheLifetimeSeconds);
        return MaxCacheLifetimeSeconds;
    }

    private bool TryGetCachedToken(string cacheKey, out string token)
    {
        lock (_lock)
        {
            // The comparison is strict, so an entry whose expiry equals the current time counts as
            // a miss.
            if (_tokenCache.TryGetValue(cacheKey, out var cached) && cached.ExpiresAtUtc > _time.GetUtcNow().UtcDateTime)
            {
                token = cached.Token;
                return true;
            }
        }

        token = string.Empty;
        return false;
    }

    public void InvalidateAll()
    {
        int evicted;
        lock (_lock)
        {
            evicted = _tokenCache.Count;
            _tokenCache.Clear();
            // Incrementing under the same lock as Clear means a fetch that snapshotted the old
            // value cannot store its token after the clear.
            _generation++;
        }

        if (evicted > 0)
        {
            _logger.LogDebug("Cleared {Count} cached OAuth token(s)", evicted);
        }
    }

    /// <summary>
    /// The cached token is compared with ordinal string equality against the one the caller reports
    /// as rejected.
    /// </summary>
    public void Invalidate(OAuthSettings settings, string rejectedToken)
    {
        var cacheKey = CacheKey(settings);
        var evicted = false;

        lock (_lock)
        {
            // Only drop THIS token: another OAuth view keyed by the same settings may
            // already have been handed a newer token, and its access token must survive
            // this view's 401.
            if (_tokenCache.TryGetValue(cacheKey, out var cached) && cached.Token == rejectedToken)
            {
                _tokenCache.Remove(cacheKey);
                evicted = true;
            }
        }

        if (evicted)
        {
            _logger.LogDebug("Dropped the rejected OAuth token for {TokenUrl}", settings.TokenUrl);
        }
    }

    /// <summary>
    /// A null ClientId or Scope interpolates as empty text, so a null scope and an empty scope
    /// share one cache entry.
    /// </summary>
    private static string CacheKey(OAuthSettings settings)
        => $"{settings.TokenUrl}|{settings.ClientId}|{settings.Scope}";

    private async Task<OAuthTokenResponse> RequestNewTokenAsync(OAuthSettings settings, CancellationToken cancellationToken)
    {
        // Uses the named client "OAuthToken", so any handlers or settings registered under that
        // name apply to the token request.
        var httpClient = _httpClientFactory.CreateClient(HttpClientName);

        // The client ID and secret go in the form body. A null value is sent as an empty field
        // rather than being left out.
        var entries = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("grant_type", "client_credentials"),
            new KeyValuePair<string, string>("client_id", settings.ClientId ?? string.Empty),
            new KeyValuePair<string, string>("client_secret", settings.ClientSecret?.ToString() ?? string.Empty)
        };

        // A blank scope is left out of the form entirely rather than sent as an empty field.
        if (!string.IsNullOrWhiteSpace(settings.Scope))
        {
            entries.Add(new KeyValuePair<string, string>("scope", settings.Scope));
        }

        var formContent = new FormUrlEncodedContent(entries);

        var response = await httpClient.PostAsync(settings.TokenUrl, formContent, cancellationToken);

        // On failure the response body is logged and an exception is thrown. This propagates out
        // of GetAccessTokenAsync with nothing cached, and the gate is released by its finally.
        if (!response.IsSuccessStatusCode)
        {
            var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

            _logger.LogError("OAuth token request failed. Status: {StatusCode}. TokenUrl: {TokenUrl}. Response: {Response}",
                response.StatusCode,
                settings.TokenUrl,
                responseContent);

            throw new UnauthorizedAccessException(
                $"Failed to acquire OAuth token from '{settings.TokenUrl}'. HTTP {(int)response.StatusCode}: {response.ReasonPhrase}");
        }

        var json = await response.Content.ReadAsStringAsync(cancellationToken);

        // A body of the JSON literal null deserialises to null and lands here.
        var tokenResponse = JsonConvert.DeserializeObject<OAuthTokenResponse>(json)
                            ?? throw new UnauthorizedAccessException($"Failed to parse the OAuth token response from '{settings.TokenUrl}'.");

        // Rejecting a blank access_token means an empty string is never cached or returned as a
        // token.
        if (string.IsNullOrWhiteSpace(tokenResponse.AccessToken))
        {
            _logger.LogError("The OAuth token response from {TokenUrl} carried no access_token. Response: {Response}",
                settings.TokenUrl,
                json);

            throw new UnauthorizedAccessException($"The OAuth token response from '{settings.TokenUrl}' carried no access token.");
        }

        return tokenResponse;
    }
}
