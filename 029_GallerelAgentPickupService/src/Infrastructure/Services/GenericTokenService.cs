using System.Net.Http.Headers;
using System.Text.Json;

namespace Gallerel.Agent.PickupService.Infrastructure.Services;

using Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// Generic token service that works with any LogApi configuration.
/// Caches one access-token per (LogApi base URL | ClientId | Scope) with a lifetime
/// equal to the provider's "expires_in" minus a safety buffer.
/// All I/O is truly async and fully cancellable.
/// </summary>
public class GenericTokenService
{

    /// <summary>
    /// Worked example: an expires_in of 3600 seconds gives a cache lifetime of 3300 seconds.
    /// </summary>
    private static readonly TimeSpan TokenRefreshBuffer = TimeSpan.FromMinutes(5);

    private readonly IHttpClientFactory _httpFactory;
    private readonly ICacheService     _cache;

    public GenericTokenService(
        IHttpClientFactory httpFactory,
        ICacheService cache)
    {
        _httpFactory = httpFactory  ?? throw new ArgumentNullException(nameof(httpFactory));
        _cache       = cache        ?? throw new ArgumentNullException(nameof(cache));
    }

    public async Task<string> GetAccessTokenAsync(
        LogApi cfg,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(cfg);
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.LogApiBaseUrl, nameof(cfg.LogApiBaseUrl));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.ClientId, nameof(cfg.ClientId));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.ClientSecret, nameof(cfg.ClientSecret));
        ArgumentException.ThrowIfNullOrWhiteSpace(cfg.IdpTokenEndpoint, nameof(cfg.IdpTokenEndpoint));

        // Include base URL in cache key to prevent token sharing across environments
        var normalizedUrl = cfg.LogApiBaseUrl.TrimEnd('/');
        var scopeKey = string.IsNullOrEmpty(cfg.Scope) ? "default" : cfg.Scope;
        var cacheKey = $"tok::{normalizedUrl}::{cfg.ClientId}::{scopeKey}";

        // Try to get cached token
        var cached = await _cache.GetOrCreateAsync<string>(cacheKey, _ => new ValueTask<string>((string?)null!), cancellationToken: ct);
        // A null or empty cached value is treated as a miss.
        if (!string.IsNullOrEmpty(cached))
            return cached!;

        // Fetch new token
        return await FetchAndCacheTokenAsync(cfg, cacheKey, ct);
    }

    private async Task<string> FetchAndCacheTokenAsync(
        LogApi cfg,
        string cacheKey,
        CancellationToken ct)
    {
        using var client = _httpFactory.CreateClient();
        
        var form = new Dictionary<string, string>
        {
            ["grant_type"]    = "client_credentials",
            ["client_id"]     = cfg.ClientId,
            ["client_secret"] = cfg.ClientSecret
        };
        if (!string.IsNullOrEmpty(cfg.Scope))
            form["scope"] = cfg.Scope!;

        using var res = await client.PostAsync(
            cfg.IdpTokenEndpoint,
            new FormUrlEncodedContent(form), ct);
        
        if (!res.IsSuccessStatusCode)
        {
            var errorMessage = await res.Content.ReadAsStringAsync(ct);
            throw new HttpRequestException(
                $"Failed to fetch access token from {cfg.IdpTokenEndpoint}. " +
                $"Status Code: {res.StatusCode}, Content: {errorMessage}",
                null,
                res.StatusCode);
        }

        // Use await using to ensure stream is disposed properly
        await using var jsonStream = await res.Content.ReadAsStreamAsync(ct);
        // Throws a JsonException if the response body is not valid JSON.
        var doc     = await JsonSerializer.DeserializeAsync<JsonElement>(jsonStream, cancellationToken: ct);

        if (!doc.TryGetProperty("access_token", out var tokenElement))
        {
            throw new InvalidOperationException($"Response does not contain 'access_token' property");
        }

        var token = tokenElement.GetString();
        if (string.IsNullOrEmpty(token))
        {
            throw new InvalidOperationException($"Access token is null or empty");
        }

        // Get expires_in if available, otherwise use default
        var expiresIn = doc.TryGetProperty("expires_in", out var expElement)
            ? (expElement.ValueKind == JsonValueKind.String
                ? (int.TryParse(expElement.GetString(), out var parsedExpires) ? parsedExpires : 600)
                : expElement.GetInt32())
            : 600; // Default to 10 minutes

        // Compute remaining lifetime with buffer
        var ttl = TimeSpan.FromSeconds(expiresIn) - TokenRefreshBuffer;
        // Worked example: an expires_in of 300 gives 0 seconds, which is raised to 150 seconds; an
        // expires_in of 40 gives 30 seconds.
        if (ttl <= TimeSpan.FromSeconds(30))  // never cache less than 30 s
            ttl = TimeSpan.FromSeconds(Math.Max(30, expiresIn / 2));

        // The local and the distributed entries expire together, so neither one can outlive the
        // token.
        await _cache.SetAsync(cacheKey, token, new CacheEntryOptions
        {
            Expiration = ttl,
            LocalCacheExpiration = ttl
        }, ct);

        return token;
    }
}
