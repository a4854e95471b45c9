using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// A downstream token provider that acquires tokens on behalf of the MCP server using delegated user authentication.
/// This is required when the identity provider does NOT support "access tokens" as an assertion type in client credentials flow.
/// 
/// Flow chosen when an MCP server scope is passed in:
/// 1. Capture the user's current refresh token from the authentication session.
/// 2. Redeem it at the token endpoint for a token with the MCP server scope (e.g. api://mcp-server/McpApi) — refresh token grant.
/// 3. Cache the downstream access token until its expiration, key'd by refresh-token + scope so a token issued for one
///    downstream scope is never reused for another.
/// 
/// When no MCP server scope is passed in, the user's current access token is
/// forwarded directly — this is only viable when the Web Client is registered as a resource server via App Roles (roles
/// stamped into the token for the current application).
/// </summary>
internal sealed class DownstreamMcpTokenProvider : IMcpTokenProvider
{
    // Refresh proactively before the token actually expires.
    private static readonly TimeSpan ExpirationBuffer = TimeSpan.FromMinutes(2);

    // Cache lifetime used while a token is being acquired.
    private static readonly TimeSpan DefaultTokenLifetime = TimeSpan.FromMinutes(55);

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IOptionsMonitor<AuthenticationSettingsModel> _authSettings;
    private readonly ConfigurationManager<OpenIdConnectConfiguration> _configManager;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IAppCache _cache;
    private readonly ILogger<DownstreamMcpTokenProvider> _logger;

    public DownstreamMcpTokenProvider(
        IHttpContextAccessor httpContextAccessor,
        IOptionsMonitor<AuthenticationSettingsModel> authSettings,
        [FromKeyedServices("webClientAuthSettings")] ConfigurationManager<OpenIdConnectConfiguration> configManager,
        IHttpClientFactory httpClientFactory,
        IAppCache cache,
        ILogger<DownstreamMcpTokenProvider> logger)
    {
        _httpContextAccessor = httpContextAccessor;
        _authSettings = authSettings;
        _configManager = configManager;
        _httpClientFactory = httpClientFactory;
        _cache = cache;
        _logger = logger;
    }

    public async Task<string?> GetAccessTokenAsync(string? scope, CancellationToken ct = default)
    {
        var httpContext = _httpContextAccessor.HttpContext;

        // Outside a request there is no signed-in user. A null return makes McpSession connect
        // without an Authorization header.
        if (httpContext == null)
        {
            _logger.LogWarning("No HttpContext available for MCP token acquisition");
            return null;
        }

        // Mode 1: no downstream scope configured — forward the user's current access token as-is.
        if (string.IsNullOrWhiteSpace(scope))
        {
            // The token is read from the tokens saved in the current authentication session.
            var currentAccessToken = await httpContext.GetTokenAsync("access_token");

            if (string.IsNullOrEmpty(currentAccessToken))
            {
                _logger.LogWarning("No access token found in the current user session");
                return null;
            }

            _logger.LogDebug("McpServerScope not configured — forwarding current access token directly");
            return currentAccessToken;
        }

        // Mode 2: exchange the refresh token for a token scoped to the MCP server.
        var refreshToken = await httpContext.GetTokenAsync("refresh_token");

        // Mode 2 cannot run without a refresh token, and it does not fall back to forwarding the
        // access token.
        if (string.IsNullOrEmpty(refreshToken))
        {
            _logger.LogWarning("No refresh token found in the current user session");
            return null;
        }

        // Per-user, per-downstream-scope cache key. A hash of the refresh token keeps raw tokens out of cache keys, and
        // including the downstream scope prevents a token issued for the MCP server from ever being reused for a
        // different downstream resource.
        var cacheKey = $"mcp:token:{ComputeTokenHash(refreshToken + "\n" + scope)}";

        // LazyCache runs this factory only when the key has no entry. The 55-minute expiry here
        // holds only until AcquireTokenAsync overwrites the same key with the token's own
        // lifetime.
        return await _cache.GetOrAddAsync(cacheKey, async () => await AcquireTokenAsync(refreshToken, scope, ct), DateTimeOffset.UtcNow.Add(DefaultTokenLifetime));
    }

    private async Task<string?> AcquireTokenAsync(string refreshToken, string scope, CancellationToken ct)
    {
        var config = await _configManager.GetConfigurationAsync(ct);
        var tokenEndpoint = config.TokenEndpoint;

        if (string.IsNullOrEmpty(tokenEndpoint))
        {
            throw new InvalidOperationException("Token endpoint not found in OpenID Connect configuration.");
        }

        var authSettings = _authSettings.CurrentValue;
        // This is an unnamed client, so no handlers or base address configured for named clients
        // apply to the token call.
        var client = _httpClientFactory.CreateClient();

        var parameters = new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",             // For delegated access, we use the refresh token to get a new access token scoped for the downstream MCP server
            ["client_id"] = authSettings.ClientId,        // This should be the client ID of the Web Client (or whichever app acquires the token on behalf of the user)
            ["client_secret"] = authSettings.ClientSecret, // This should be the client secret of the Web Client (or whichever app acquires the token on behalf of the user)
            ["refresh_token"] = refreshToken,             // This is the refresh token of the user that allows us to get new access tokens on behalf of the user
            ["scope"] = scope  // This is the downstream scope (MCP server) we want the new access token to be scoped for
        };

        var content = new FormUrlEncodedContent(parameters);
        using var response = await client.PostAsync(tokenEndpoint, content, ct);
        var responseContent = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            // The body is parsed only for the log. The thrown exception carries just the status
            // code and setup guidance.
            var (error, errorDescription) = TryExtractError(responseContent);

            _logger.LogError(
                "MCP token acquisition failed: {StatusCode} {ErrorCode} — {ErrorDescription}",
                response.StatusCode,
                error,
                errorDescription);

            throw new InvalidOperationException(
                $"Failed to acquire token for MCP server. Status: {response.StatusCode}. " +
                "Verify that the WebClient app registration has delegated API permissions for the MCP server, " +
                "that consent has been granted, and that McpServerScope targets the MCP resource.");
        }

        // A malformed body throws JsonException here. A literal JSON null yields a null record,
        // and the check below catches that.
        var tokenResponse = JsonSerializer.Deserialize<DownstreamTokenResponse>(responseContent);

        if (string.IsNullOrEmpty(tokenResponse?.AccessToken))
        {
            _logger.LogError("MCP token acquisition returned empty access token");
            throw new InvalidOperationException("MCP token acquisition returned an empty access token.");
        }

        // Cache the downstream token until its expiration (minus a small buffer to avoid using tokens that are about to expire).
        if (tokenResponse.ExpiresIn > 0)
        {
            // With expires_in 3600, the entry lives 3600 s − 120 s = 58 minutes. If expires_in is
            // 120 or less, remaining is zero or negative, nothing is added, and the 55-minute
            // entry from GetOrAddAsync stands.
            var remaining = TimeSpan.FromSeconds(tokenResponse.ExpiresIn) - ExpirationBuffer;
            if (remaining > TimeSpan.Zero)
            {
                // This must match the key built in GetAccessTokenAsync exactly, separator
                // included. Otherwise Add creates a second entry and the factory's entry keeps the
                // 55-minute default.
                var cacheKey = $"mcp:token:{ComputeTokenHash(refreshToken + "\n" + scope)}";
                _cache.Add(cacheKey, tokenResponse.AccessToken, DateTimeOffset.UtcNow.Add(remaining));
            }
        }

        _logger.LogDebug("Successfully acquired delegated token for MCP server");
        return tokenResponse.AccessToken;
    }

    /// <summary>
    /// Hex of the first 16 bytes of the SHA-256 hash — stable, opaque, collision-resistant enough for a cache key.
    /// </summary>
    private static string ComputeTokenHash(string token)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(token));
        // Sixteen bytes give 32 lowercase hex characters, so the key is always "mcp:token:" plus
        // 32 characters.
        return Convert.ToHexStringLower(bytes[..16]);
    }

    /// <summary>
    /// Extracts the OAuth error code and description from an error response body.
    /// </summary>
    private static (string? Error, string? ErrorDescription) TryExtractError(string responseContent)
    {
        try
        {
            using var document = JsonDocument.Parse(responseContent);
            var error = document.RootElement.TryGetProperty("error", out var errorElement) ? errorElement.GetString() : null;
            var errorDescription = document.RootElement.TryGetProperty("error_description", out var descriptionElement) ? descriptionElement.GetString() : null;
            return (error, errorDescription);
        }
        catch
        {
            return (null, null);
        }
    }

    private sealed record DownstreamTokenResponse(
        [property: JsonPropertyName("access_token")] string? AccessToken,
        [property: JsonPropertyName("token_type")] string? TokenType,
        [property: JsonPropertyName("expires_in")] int ExpiresIn);
}
