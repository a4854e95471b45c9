/*
 * Obtains OAuth 2.0 bearer tokens for CreateWebClient by posting client-credentials form data to
 * the configured token URL, and keeps each token in a process-wide cache until shortly before it
 * expires. GetAccessToken checks the cache under a lock, calls RequestNewToken outside the lock on
 * a miss, then stores the result under the lock again. OAuthTokenResponse is the JSON shape read
 * from the endpoint.
 */
using log4net;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    /// <summary>
    /// Provides OAuth 2.0 client-credentials token acquisition with in-memory caching.
    /// Thread-safe: tokens are cached per (tokenUrl, clientId, scope) combination.
    /// </summary>
    internal static class OAuthTokenService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(OAuthTokenService));
        /// <summary>
        /// Entries are only added or overwritten, never removed; the stored expiry already includes
        /// the buffer.
        /// </summary>
        private static readonly Dictionary<string, (string token, DateTime expiry)> _tokenCache = new();
        private static readonly object _lock = new();
        /// <summary>
        /// Tokens count as expired this many seconds early, so a request does not start with a
        /// token about to lapse.
        /// </summary>
        private const int ExpiryBufferSeconds = 60;

        /// <summary>
        /// Gets a valid access token for the given OAuth settings, using a cached token
        /// when available and requesting a new one when the cached token is about to expire.
        /// </summary>
        internal static string GetAccessToken(OAuthSettings settings)
        {
            // The secret is not part of the key, so settings differing only in secret share one
            // cached token.
            var cacheKey = $"{settings.TokenUrl}|{settings.ClientId}|{settings.Scope}";

            lock (_lock)
            {
                if (_tokenCache.TryGetValue(cacheKey, out var cached) && cached.expiry > DateTime.UtcNow)
                {
                    return cached.token;
                }
            }

            // The lock is not held during the HTTP call, so concurrent misses for one key can each
            // request a token; the last one stored wins.
            var tokenResponse = RequestNewToken(settings);
            // With expires_in 3600 the token is reused for 3540 seconds. With expires_in 30, or a
            // missing value read as 0, expiry is now, so the next call requests again.
            var expiry = DateTime.UtcNow.AddSeconds(Math.Max(tokenResponse.ExpiresIn - ExpiryBufferSeconds, 0));

            lock (_lock)
            {
                _tokenCache[cacheKey] = (tokenResponse.AccessToken, expiry);
            }

            _log.Debug($"OAuth token acquired from {settings.TokenUrl} (expires in {tokenResponse.ExpiresIn}s)");
            return tokenResponse.AccessToken;
        }

        private static OAuthTokenResponse RequestNewToken(OAuthSettings settings)
        {
            // A new HttpClient is disposed when the method returns; the POST is awaited by
            // blocking.
            using var httpClient = new HttpClient();

            var body = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "client_credentials"),
                new KeyValuePair<string, string>("client_id", settings.ClientId),
                new KeyValuePair<string, string>("client_secret", settings.ClientSecret?.ToString()),
            };

            if (!string.IsNullOrWhiteSpace(settings.Scope))
            {
                body.Add(new KeyValuePair<string, string>("scope", settings.Scope));
            }

            var formContent = new FormUrlEncodedContent(body);
            var response = httpClient.PostAsync(settings.TokenUrl, formContent).GetAwaiter().GetResult();

            // A failure is logged with the response body and thrown to GetAccessToken's caller, so
            // nothing is cached.
            if (!response.IsSuccessStatusCode)
            {
                var errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                _log.Error($"OAuth token request failed. Status: {response.StatusCode}. TokenUrl: {settings.TokenUrl}. Response: {errorContent}");
                throw new UnauthorizedAccessException($"Failed to acquire OAuth token from '{settings.TokenUrl}'. HTTP {(int)response.StatusCode}: {response.ReasonPhrase}");
            }

            var jsonResponse = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // JSON fields map through the JsonProperty names on OAuthTokenResponse.
            return JsonConvert.DeserializeObject<OAuthTokenResponse>(jsonResponse);
        }
    }

    /// <summary>
    /// Represents the JSON body returned by a standard OAuth 2.0 token endpoint (RFC 6749 § 5.1).
    /// </summary>
    internal class OAuthTokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Lifetime in seconds; GetAccessToken derives the cache expiry from it.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
