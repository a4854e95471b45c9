/*
 * Supplies the bearer token for a downstream MCP call. With a blank scope it returns an existing
 * access token: the captured session's, or the one stored with the current request's sign-in. With
 * a scope it exchanges a refresh token, taken from the session or the request, at the token
 * endpoint found through OpenID Connect discovery. The result is cached under a hash of the
 * refresh token and the scope. A missing context or token yields null, while a failed exchange is
 * logged and thrown.
 */
using System.Text.Json.Serialization;
using LazyCache;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Acquires delegated JWT tokens for downstream MCP server calls using the OAuth 2.0
/// On-Behalf-Of (OBO) flow via refresh_token exchange.
/// </summary>
/// <remarks>
/// <para>
/// Refresh-token exchange is OAuth 2.0 Refresh Token Grant Type (RFC 6749 section 6).
/// Microsoft Identity validates AADSTS consent on exchange, so any scope sent must be pre-consented
/// or the call will fail with interaction_required. For that reason, McpServerScope is optional:
/// when omitted we forward the user's current access token (audience = this app), because
/// the MCP server accepts tokens issued to the WebClient's own application ID.
/// </para>
/// </remarks>
internal sealed class DownstreamMcpTokenProvider : IMcpTokenProvider
{
    /// <summary>
    /// Don't reuse a cached exchange token once it is within this window of its real expiry.
    /// </summary>
    private static readonly TimeSpan ExpirationBuffer = TimeSpan.FromMinutes(2);

    /// <summary>
    /// How long to hold an exchange token when its response carried no expiry.
    /// </summary>
    private static readonly TimeSpan DefaultTokenLifetime = TimeSpan.FromMinutes(55);

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IOptionsMonitor<AuthenticationSettingsModel> _authSettings;
    private readonly Microsoft.IdentityModel.Protocols.ConfigurationManager<Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectConfiguration> _configManager;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly LazyCache.IAppCache _cache;
    private readonly ILogger<DownstreamMcpTokenProvider> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DownstreamMcpTokenProvider"/> class.
    /// </summary>
    /// <param name="httpContextAccessor">HTTP context accessor used to retrieve the current user's refresh token.</param>
    /// <param name="authSettings">Monitor-based authentication settings (cached for real-time updates).</param>
    /// <param name="configManager">OpenID Connect configuration manager for discovering token endpoints.</param>
    /// <param name="httpClientFactory">Factory for creating HTTP clients for token requests.</param>
    /// <param name="cache">Application cache for storing acquired tokens.</param>
    /// <param name="logger">Logger instance for diagnostic output.</param>
    public DownstreamMcpTokenProvider(
        IHttpContextAccessor httpContextAccessor,
        IOptionsMonitor<AuthenticationSettingsModel> authSettings,
        [Microsoft.Extensions.DependencyInjection.FromKeyedServices("webClientAuthSettings")]
        Microsoft.IdentityModel.Protocols.ConfigurationManager<Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectConfiguration> configManager,
        IHttpClientFactory httpClientFactory,
        LazyCache.IAppCache cache,
        ILogger<DownstreamMcpTokenProvider> logger)
    {
        _httpContextAccessor = httpContextAccessor;
        _authSettings = authSettings;
        _configManager = configManager;
        _httpClientFactory = httpClientFactory;
        _cache = cache;
        _logger = logger;
    }

    /// <summary>
    /// Gets a delegated access token for the specified downstream scope.
    /// </summary>
    /// <param name="scope">The scope for which to acquire the token (e.g., "gallerel-mcp-server").</param>
    /// <param name="session">The caller's session tokens, when the caller has one.</param>
    /// <param name="ct">Optional cancellation token to observe.</param>
    /// <returns>The delegated token string, or null if the user session lacks a required token.</returns>
    public async Task<string?> GetAccessTokenAsync(string scope, AssistantSessionTokens? session, CancellationToken ct = default)
    {
        var mcpServerScope = scope;

        // Callers with a captured user session use its tokens.
        if (session is not null)
        {
            // A session with a blank scope returns its own access token, with no exchange or
            // caching here.
            if (string.IsNullOrWhiteSpace(mcpServerScope))
                return await session.GetAccessTokenAsync(ct);

            // The session's refresh token may be empty, in which case ExchangeAsync returns null
            // without contacting the endpoint.
            return await ExchangeAsync(session.RefreshToken, mcpServerScope, ct);
        }

        // Without a session, the token comes from the ambient request; a call made outside a
        // request has no context and gets null.
        var context = _httpContextAccessor.HttpContext;
        if (context is null)
        {
            _logger.LogWarning("No HttpContext available for MCP token acquisition");
            return null;
        }

        // If scope not configured, forward current access token (audience expected to be this app).
        if (string.IsNullOrWhiteSpace(mcpServerScope))
        {
            // Reads the token saved with the sign-in's authentication properties; this path
            // forwards it as is, with no expiry check.
            var accessToken = await context.GetTokenAsync("access_token");
            if (string.IsNullOrEmpty(accessToken))
            {
                _logger.LogWarning("No access token found in the current user session");
                return null;
            }

            _logger.LogDebug("McpServerScope not configured — forwarding current access token directly");
            return accessToken;
        }

        // The refresh token stored with the sign-in drives the exchange; a missing one yields null
        // in ExchangeAsync.
        var refreshToken = await context.GetTokenAsync("refresh_token");
        return await ExchangeAsync(refreshToken, mcpServerScope, ct);
    }

    /// <summary>
    /// Runs a refresh-token exchange, holding the result until just inside its own lifetime.
    /// </summary>
    /// <remarks>
    /// The cache key carries a fingerprint of the refresh token and the scope, so a token
    /// acquired for one identity is never handed to another. A failed acquisition propagates
    /// and is not kept.
    /// </remarks>
    private async Task<string?> ExchangeAsync(string? refreshToken, string mcpServerScope, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(refreshToken))
        {
            _logger.LogWarning("No refresh token found in the current user session");
            return null;
        }

        // Joining with a newline keys one refresh token separately for each scope, and a different
        // refresh token for the same user hashes to a new key.
        var cacheKey = "mcp:token:" + ComputeTokenHash(refreshToken + "\n" + mcpServerScope);

        // The entry gets an absolute expiry 55 minutes from now. LazyCache runs the factory once
        // for concurrent callers of the same key.
        return await _cache.GetOrAddAsync(cacheKey, async () =>
        {
            return await AcquireTokenAsync(refreshToken, mcpServerScope, ct);
        }, DateTimeOffset.UtcNow.Add(DefaultTokenLifetime));
    }

    /// <summary>
    /// A fingerprint, not the token: the cache key stays informative without putting a
    /// credential in a log line or key dump.
    /// </summary>
    private static string ComputeTokenHash(string token)
    {
        var bytes = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(token));
        // Keeps the first 16 bytes of the SHA-256 digest, which gives 32 lowercase hex characters.
        return Convert.ToHexStringLower(bytes[..16]);
    }

    /// <summary>
    /// The exchange itself.
    /// </summary>
    private async Task<string?> AcquireTokenAsync(string refreshToken, string mcpServerScope, CancellationToken ct)
    {
        // Get token endpoint from OIDC configuration using ConfigurationManager.
        var config = await _configManager.GetConfigurationAsync(ct);
        var tokenEndpoint = config.TokenEndpoint;
        // Discovery must yield an endpoint; without one, no token request is attempted.
        if (string.IsNullOrEmpty(tokenEndpoint))
            throw new InvalidOperationException("Token endpoint not found in OpenID Connect configuration.");

        // OAuth 2.0 refresh_token grant (RFC 6749 section 6) for the delegated downstream scope
        var currentSettings = _authSettings.CurrentValue;
        // The client credentials go in the form body next to the refresh token, and the scope
        // names the downstream resource.
        var parameters = new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["client_id"] = currentSettings.ClientId,
            ["client_secret"] = currentSettings.ClientSecret,
            ["refresh_token"] = refreshToken,
            ["scope"] = mcpServerScope
        };

        // An unnamed client from the factory posts the form; the using disposes the response once
        // its body has been read.
        var httpClient = _httpClientFactory.CreateClient();
        using var response = await httpClient.PostAsync(tokenEndpoint, new FormUrlEncodedContent(parameters), ct);
        var responseContent = await response.Content.ReadAsStringAsync(ct);

        // The parsed error is only logged; the exception carries the status code but neither the
        // response body nor any token.
        if (!response.IsSuccessStatusCode)
        {
            (string? errorCode, string? errorDescription) = TryExtractError(responseContent);
            _logger.LogError(
                "MCP token acquisition failed: {StatusCode} {ErrorCode} — {ErrorDescription}",
                response.StatusCode, errorCode, errorDescription);
            throw new InvalidOperationException(
                $"Failed to acquire token for MCP server. Status: {response.StatusCode}. " +
                $"Verify that the WebClient app registration has delegated API permissions for the MCP server, " +
                $"that consent has been granted, and that McpServerScope targets the MCP resource.");
        }

        // An empty access_token, a JSON null body and a missing field all end in the exception
        // below. An absent expires_in leaves ExpiresIn at 0.
        var tokenResponse = System.Text.Json.JsonSerializer.Deserialize<DownstreamTokenResponse>(responseContent);
        if (string.IsNullOrEmpty(tokenResponse?.AccessToken))
        {
            _logger.LogError("MCP token acquisition returned empty access token");
            throw new InvalidOperationException("MCP token acquisition returned an empty access token.");
        }

        // With no positive expiry, no shorter lifetime is set here, leaving the 55-minute expiry
        // given in ExchangeAsync.
        if (tokenResponse.ExpiresIn > 0)
        {
            // Example: expires_in 3600 gives 60 minutes less 2, which is 58 minutes. expires_in
            // 100 gives 100 less 120 seconds, which is negative, so the key is removed instead.
            var lifetime = TimeSpan.FromSeconds(tokenResponse.ExpiresIn) - ExpirationBuffer;
            // Built the same way as in ExchangeAsync, so both address one entry.
            var cacheKey = "mcp:token:" + ComputeTokenHash(refreshToken + "\n" + mcpServerScope);

            if (lifetime > TimeSpan.Zero)
                _cache.Add(cacheKey, tokenResponse.AccessToken, DateTimeOffset.UtcNow.Add(lifetime));
            else
                _cache.Remove(cacheKey);
        }

        // Only the outcome is logged, never the token itself.
        _logger.LogDebug("Successfully acquired delegated token for MCP server");
        return tokenResponse.AccessToken;
    }

    /// <summary>
    /// Tries to pull OAuth error codes out of a token endpoint response, for logging only.
    /// </summary>
    private static (string? errorCode, string? errorDescription) TryExtractError(string responseContent)
    {
        try
        {
            using var errorDoc = System.Text.Json.JsonDocument.Parse(responseContent);
            // A body that is not JSON, a root that is not an object, or an error field that is not
            // a string all throw and land in the catch.
            string? errorCode = errorDoc.RootElement.TryGetProperty("error", out var e) ? e.GetString() : null;
            string? errorDescription = errorDoc.RootElement.TryGetProperty("error_description", out var d) ? d.GetString() : null;
            return (errorCode, errorDescription);
        }
        catch
        {
            return (null, null);
        }
    }

    /// <summary>
    /// Represents the downstream token response from OAuth 2.0 refresh token grant.
    /// </summary>
    private sealed record DownstreamTokenResponse(
        [property: JsonPropertyName("access_token")] string? AccessToken,
        [property: JsonPropertyName("token_type")] string? TokenType,
        [property: JsonPropertyName("expires_in")] int ExpiresIn);
}
