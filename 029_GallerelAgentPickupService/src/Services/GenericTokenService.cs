using Gallerel.Libraries.Agent.Abstractions;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Models;

namespace Gallerel.Agent.PickupService.Services;

/// <summary>
/// Generic token service capable of acquiring and caching OAuth2 access tokens for ANY IdP using the Client Credentials flow.
/// This service is IdP‑agnostic: supply a token endpoint in configuration.
/// </summary>
public class GenericTokenService
{
    /// <summary>
    /// Cached tokens expire this much earlier than the IdP lifetime, so a token taken from the
    /// cache still has some validity left when it is sent.
    /// </summary>
    private static readonly TimeSpan TokenRefreshBuffer = TimeSpan.FromMinutes(5);
    private readonly ICacheService _cache;
    private readonly IHttpClientFactory _httpFactory;
    private readonly ILogger<GenericTokenService> _logger;

    /// <summary>
    /// Note: We rely on distributed caching to avoid token requests on every call.
    /// </summary>
    public GenericTokenService(IHttpClientFactory httpFactory, ICacheService cache, ILogger<GenericTokenService> logger)
    {
        _httpFactory = httpFactory ?? throw new ArgumentNullException(nameof(httpFactory));
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _logger.LogDebug("GenericTokenService initialized");
    }

    /// <summary>
    /// Gets access token using the Client Credentials flow.
    /// </summary>
    public async Task<string> GetAccessTokenAsync(LogApi cfg, CancellationToken ct = default)
    {
        // The null-conditional access lets this log line run before the argument checks below,
        // even when cfg is null.
        _logger.LogDebug("GetAccessTokenAsync called for ClientId: {ClientId}", cfg?.ClientId);

        ArgumentNullException.ThrowIfNull(cfg);
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.LogApiBaseUrl, nameof(cfg.LogApiBaseUrl));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.ClientId, nameof(cfg.ClientId));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.ClientSecret, nameof(cfg.ClientSecret));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.IdpTokenEndpoint, nameof(cfg.IdpTokenEndpoint));

        // Trimming the trailing slash makes the cache key the same whether or not the base URL
        // ends in '/'.
        var baseUrl = cfg.LogApiBaseUrl.TrimEnd('/');
        // When no scope is configured, the key uses the literal "default", so all scope-less
        // configurations for one base URL and client share a single entry.
        var scope = string.IsNullOrEmpty(cfg.Scope) ? "default" : cfg.Scope;
        var cacheKey = $"tok::{baseUrl}::{cfg.ClientId}::{scope}";

        _logger.LogDebug("Checking cache for token with key: {CacheKey}", cacheKey);

        // The factory returns null and passes no entry options, so a cache miss only yields an
        // empty result; the real token is stored by FetchAndCacheTokenAsync.
        var cachedToken = await _cache.GetOrCreateAsync<string>(
            cacheKey,
            _ => new ValueTask<string>(default(string)!),
            null, ct);

        if (!string.IsNullOrEmpty(cachedToken))
        {
            _logger.LogDebug("Token found in cache for ClientId: {ClientId}", cfg.ClientId);
            return cachedToken;
        }

        _logger.LogDebug("Token not in cache, fetching new token for ClientId: {ClientId}", cfg.ClientId);
        return await FetchAndCacheTokenAsync(cfg, cacheKey, ct);
    }

    /// <summary>
    /// Fetches a new token from IdP and caches it.
    /// </summary>
    private async Task<string> FetchAndCacheTokenAsync(LogApi cfg, string cacheKey, CancellationToken ct)
    {
        _logger.LogDebug("Fetching new token from IdP endpoint: {Endpoint}", cfg.IdpTokenEndpoint);

        using var client = _httpFactory.CreateClient();

        var data = new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = cfg.ClientId,
            ["client_secret"] = cfg.ClientSecret
        };

        // The scope form field is sent only when a scope is configured, even though the cache key
        // substitutes "default".
        if (!string.IsNullOrEmpty(cfg.Scope))
        {
            data["scope"] = cfg.Scope;
            _logger.LogDebug("Using scope: {Scope}", cfg.Scope);
        }

        using var response = await client.PostAsync(cfg.IdpTokenEndpoint, new FormUrlEncodedContent(data), ct);

        if (!response.IsSuccessStatusCode)
        {
            // The error body goes into both the log and the exception message, so an IdP error
            // description reaches the caller.
            var error = await response.Content.ReadAsStringAsync(ct);

            _logger.LogError("Failed to fetch access token. Status: {StatusCode}, Error: {Error}",
                response.StatusCode, error);

            throw new HttpRequestException($"Failed to fetch access token from {cfg.IdpTokenEndpoint}. " +
                                           $"Status Code: {response.StatusCode}, Content: {error}", null, response.StatusCode);
        }

        _logger.LogDebug("Token fetched successfully from IdP");

        await using var jsonStream = await response.Content.ReadAsStreamAsync(ct);

        var jsonResponse = await System.Text.Json.JsonSerializer.DeserializeAsync<System.Text.Json.JsonElement>(jsonStream, cancellationToken: ct);

        if (!jsonResponse.TryGetProperty("access_token", out var accessTokenElement))
        {
            throw new InvalidOperationException("Response does not contain 'access_token' property");
        }

        var accessToken = accessTokenElement.GetString();

        if (string.IsNullOrEmpty(accessToken))
        {
            throw new InvalidOperationException("Access token is null or empty");
        }

        // A missing expires_in falls back to 600 seconds. A quoted numeric string is accepted as
        // well; a string that does not parse also falls back to 600 seconds.
        var expiresInSeconds = (jsonResponse.TryGetProperty("expires_in", out var expiresElement)
            ? (expiresElement.ValueKind == System.Text.Json.JsonValueKind.String
                ? (int.TryParse(expiresElement.GetString(), out var parsedExpires) ? parsedExpires : (int?)null)
                : expiresElement.GetInt32())
            : (int?)null) ?? 600;
        var originalExpiration = TimeSpan.FromSeconds(expiresInSeconds);

        // Calculate TTL for cache entry (original - buffer)
        var cacheTimeout = originalExpiration - TokenRefreshBuffer;

        // If buffer would make token too short (<=30s), use half of original token expiration
        if (cacheTimeout <= TimeSpan.FromSeconds(30))
        {
            // For example, 3600 s gives a TTL of 3300 s. 300 s gives 0, so half is used, 150 s. 40
            // s gives 20 s. A floor of 30 s applies, so a TTL can be longer than a very short
            // token's lifetime.
            cacheTimeout = TimeSpan.FromSeconds(Math.Max(30, expiresInSeconds / 2));
        }

        _logger.LogDebug("Caching token with TTL: {TTL} seconds (original expiration: {OriginalExpiration} seconds)",
            cacheTimeout.TotalSeconds, originalExpiration.TotalSeconds);

        // Single set on the full tag‑enabled cache path
        await _cache.SetAsync(cacheKey, accessToken, new CacheEntryOptions
        {
            Expiration = cacheTimeout,
            LocalCacheExpiration = cacheTimeout
        }, ct);

        _logger.LogDebug("Token cached successfully");

        return accessToken;
    }
}
