using System.Text.Json;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.IBM.Services.LogApi
{
    /// <summary>
    /// Fetches and caches OAuth2 access tokens from customer identity provider.
    /// Tokens are cached for their lifetime minus a 5-minute buffer to prevent expiration-race conditions.
    /// </summary>
    public class GenericTokenService
    {
        private readonly System.Net.Http.IHttpClientFactory _httpFactory;
        private readonly ICacheService _cache;
        private readonly ILogger<GenericTokenService> _logger;

        /// <summary>
        /// Cache key prefix for storing client access tokens.
        /// Pattern: tok::{baseUrl}::{ClientId}::{Scope}
        /// </summary>
        private const string CacheKeyPrefix = "tok::";

        /// <summary>
        /// Token lifetime buffer in seconds. Tokens are cached for (expiresIn - buffer) seconds
        /// to ensure they don't expire while in-flight or being used by callers.
        /// </summary>
        private static readonly System.TimeSpan TokenRefreshBuffer = System.TimeSpan.FromMinutes(5);

        public GenericTokenService(
            System.Net.Http.IHttpClientFactory httpFactory,
            ICacheService cache,
            ILogger<GenericTokenService> logger)
        {
            _httpFactory = httpFactory ?? throw new System.ArgumentNullException(nameof(httpFactory));
            _cache = cache ?? throw new System.ArgumentNullException(nameof(cache));
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));

            _logger.LogDebug("GenericTokenService initialized");
        }

        /// <summary>
        /// Retrieves an access token from the cache or by fetching from the configured
        /// identity provider endpoint. Caches the token with expiration buffer.
        /// </summary>
        public async Task<string> GetAccessTokenAsync(Gallerel.Agent.IBM.Models.Settings.LogApi cfg, System.Threading.CancellationToken ct = default)
        {
            _logger.LogDebug("GetAccessTokenAsync called for ClientId: {ClientId}", cfg?.ClientId);

            System.ArgumentNullException.ThrowIfNull(cfg, nameof(cfg));
            // All settings are checked before the cache key is built, so a bad config fails the
            // same way on a cache hit or a miss.
            System.ArgumentException.ThrowIfNullOrWhiteSpace(cfg.LogApiBaseUrl, nameof(cfg.LogApiBaseUrl));
            System.ArgumentException.ThrowIfNullOrWhiteSpace(cfg.ClientId, nameof(cfg.ClientId));
            System.ArgumentException.ThrowIfNullOrWhiteSpace(cfg.ClientSecret, nameof(cfg.ClientSecret));
            System.ArgumentException.ThrowIfNullOrWhiteSpace(cfg.IdpTokenEndpoint, nameof(cfg.IdpTokenEndpoint));

            // Build unique cache key from configuration fingerprint
            var baseUrl = cfg.LogApiBaseUrl.TrimEnd('/');
            // A missing scope maps to "default" so configs without a scope still get one stable
            // key.
            var scope = string.IsNullOrEmpty(cfg.Scope) ? "default" : cfg.Scope;
            // Client id and scope are part of the key, so clients on the same base URL never share
            // a token.
            var cacheKey = $"{CacheKeyPrefix}{baseUrl}::{cfg.ClientId}::{scope}";

            _logger.LogDebug("Checking cache for token with key: {CacheKey}", cacheKey);

            // Check cache first
            var cachedToken = await _cache.GetOrCreateAsync(
                cacheKey,
                _ => new System.Threading.Tasks.ValueTask<string?>((string?)null), // Miss indicator
                token: ct);

            // The factory returns null on a miss; an empty string is also treated as a miss and
            // fetched again.
            if (!string.IsNullOrEmpty(cachedToken))
            {
                _logger.LogDebug("Token found in cache for ClientId: {ClientId}", cfg.ClientId);
                return cachedToken;
            }

            _logger.LogDebug("Token not in cache, fetching new token for ClientId: {ClientId}", cfg.ClientId);

            // Cache miss - fetch new token
            var newToken = await FetchAndCacheTokenAsync(cfg, cacheKey, ct);
            return newToken;
        }

        /// <summary>
        /// Fetches a new token from the identity provider and caches it with token lifetime buffer.
        /// </summary>
        private async Task<string> FetchAndCacheTokenAsync(
            Gallerel.Agent.IBM.Models.Settings.LogApi cfg,
            string cacheKey,
            System.Threading.CancellationToken ct)
        {
            _logger.LogDebug("Fetching new token from IdP endpoint: {Endpoint}", cfg.IdpTokenEndpoint);

            using var client = _httpFactory.CreateClient();

            // Build OAuth2 token request
            var tokenRequestData = new System.Collections.Generic.Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["client_id"] = cfg.ClientId,
                ["client_secret"] = cfg.ClientSecret
            };

            // Add optional scope if configured
            if (!string.IsNullOrEmpty(cfg.Scope))
            {
                tokenRequestData["scope"] = cfg.Scope;
                _logger.LogDebug("Using scope: {Scope}", cfg.Scope);
            }

            // client_credentials form post; the secret goes in the body, not in a header.
            using var response = await client.PostAsync(
                cfg.IdpTokenEndpoint,
                new System.Net.Http.FormUrlEncodedContent(tokenRequestData),
                ct);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync(ct);
                _logger.LogError(
                    "Failed to fetch access token. Status: {StatusCode}, Error: {Error}",
                    response.StatusCode,
                    errorContent);

                // The exception carries the status code so callers can tell rejected credentials
                // from server errors.
                throw new System.Net.Http.HttpRequestException(
                    $"Failed to fetch access token from {cfg.IdpTokenEndpoint}. " +
                    $"Status Code: {response.StatusCode}, Content: {errorContent}",
                    null,
                    response.StatusCode);
            }

            _logger.LogDebug("Token fetched successfully from IdP");

            // Parse response
            var jsonStream = await response.Content.ReadAsStreamAsync(ct);
            try
            {
                var json = await System.Text.Json.JsonSerializer.DeserializeAsync<System.Text.Json.JsonElement>(
                    jsonStream,
                    cancellationToken: ct);

                // Extract required fields
                if (!json.TryGetProperty("access_token", out var accessTokenElement))
                {
                    throw new System.InvalidOperationException(
                        "Response does not contain 'access_token' property");
                }

                var token = accessTokenElement.GetString();
                if (string.IsNullOrEmpty(token))
                {
                    throw new System.InvalidOperationException("Access token is null or empty");
                }

                // Extract expires_in (in seconds) from response
                var expiresIn = json.TryGetProperty("expires_in", out var expiresElement)
                    ? (expiresElement.ValueKind == JsonValueKind.String
                        ? (int.TryParse(expiresElement.GetString(), out var parsedExpires) ? parsedExpires : 600)
                        : expiresElement.GetInt32())
                    : 600; // Default to 10 minutes if not specified

                // Calculate cache expiration: token lifetime minus buffer
                var totalCacheExpiration = System.TimeSpan.FromSeconds(expiresIn);
                // For example expires_in 3600 gives a 55 minute TTL and 600 gives 5 minutes.
                var bufferedCacheExpiration = totalCacheExpiration - TokenRefreshBuffer;

                // Ensure minimum 30-second expiration (safety check for very short-lived tokens)
                if (bufferedCacheExpiration <= System.TimeSpan.FromSeconds(30))
                {
                    // Short lifetimes are handled here: expires_in 200 gives max(30, 100) = 100
                    // seconds, and 40 gives 30 seconds, which is past half of that token's life.
                    bufferedCacheExpiration = System.TimeSpan.FromSeconds(System.Math.Max(30, expiresIn / 2));
                }

                _logger.LogDebug(
                    "Caching token with TTL: {TTL} seconds (original expiration: {OriginalExpiration} seconds)",
                    bufferedCacheExpiration.TotalSeconds,
                    totalCacheExpiration.TotalSeconds);

                // Cache the token with buffered expiration
                await _cache.SetAsync(
                    cacheKey,
                    token,
                    new CacheEntryOptions
                    {
                        Expiration = bufferedCacheExpiration,
                        LocalCacheExpiration = bufferedCacheExpiration
                    },
                    ct);

                _logger.LogDebug("Token cached successfully");
                return token;
            }
            finally
            {
                // The stream is disposed in the finally block, so it is released even when parsing
                // throws.
                if (jsonStream != null)
                    await jsonStream.DisposeAsync();
            }
        }
    }
}
