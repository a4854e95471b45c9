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
using Gallerel.WebClientCore.SettingsModel;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Implements the On-Behalf-Of (OBO) OAuth 2.0 flow to exchange the current user's
/// access token for a new token scoped to the MCP server.
/// </summary>
/// <remarks>
/// <para>
/// This enables downstream API calls to carry the actual user's identity instead of
/// the Web Client's service identity. For example, role checks in API controllers
/// evaluate against the real user's roles.
/// </para>
/// <para>
/// Prerequisites:
/// <list type="bullet">
/// <item>The Web Client app registration must have API permissions exposed by the MCP Server app registration.</item>
/// <item>Admin consent must be granted for the WebClient → MCP Server API permission.</item>
/// <item>The MCP server must have scopes configured in its app registration (e.g. <c>access_as_user</c>).</item>
/// </list>
/// </para>
/// <para>
/// The OBO exchange result is cached per user token hash with expiration matching
/// the token's remaining lifetime (minus a 2-minute buffer).
/// </para>
/// </remarks>
internal sealed class OboMcpTokenProvider : IMcpTokenProvider
{
    /// <summary>
    /// Buffer to subtract from token expiration to avoid using tokens that are about to expire.
    /// </summary>
    private static readonly TimeSpan ExpirationBuffer = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Fallback cache duration when the token response does not include an expiration.
    /// </summary>
    private static readonly TimeSpan DefaultTokenLifetime = TimeSpan.FromMinutes(55);

    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly IOptionsMonitor<AuthenticationSettingsModel> authSettings;
    private readonly IOptions<McpSettingsModel> mcpSettings;
    private readonly ConfigurationManager<OpenIdConnectConfiguration> configManager;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IAppCache cache;
    private readonly ILogger<OboMcpTokenProvider> logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="OboMcpTokenProvider"/> class.
    /// </summary>
    /// <param name="httpContextAccessor">Provides access to the current HTTP context and user claims.</param>
    /// <param name="authSettings">Current OIDC client credentials for the OBO token request.</param>
    /// <param name="mcpSettings">MCP server configuration including the target scope.</param>
    /// <param name="configManager">OpenID Connect configuration manager for discovering the token endpoint.</param>
    /// <param name="httpClientFactory">Factory for creating <see cref="HttpClient"/> instances.</param>
    /// <param name="cache">Application-level cache for storing exchanged tokens.</param>
    /// <param name="logger">The logger instance.</param>
    public OboMcpTokenProvider(
        IHttpContextAccessor httpContextAccessor,
        IOptionsMonitor<AuthenticationSettingsModel> authSettings,
        IOptions<McpSettingsModel> mcpSettings,
        [FromKeyedServices("webClientAuthSettings")] ConfigurationManager<OpenIdConnectConfiguration> configManager,
        IHttpClientFactory httpClientFactory,
        IAppCache cache,
        ILogger<OboMcpTokenProvider> logger)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.authSettings = authSettings;
        this.mcpSettings = mcpSettings;
        this.configManager = configManager;
        this.httpClientFactory = httpClientFactory;
        this.cache = cache;
        this.logger = logger;
    }

    /// <inheritdoc />
    public async Task<string?> GetAccessTokenAsync(CancellationToken ct = default)
    {
        // HttpContext is null outside a request, such as in background work, so no user token can
        // be obtained there.
        var httpContext = this.httpContextAccessor.HttpContext;
        if (httpContext is null)
        {
            this.logger.LogWarning("No HttpContext available for OBO token exchange");
            return null;
        }

        // Get the user's access token from the authentication session
        var userAccessToken = await httpContext.GetTokenAsync("access_token");
        // Returns null, rather than throwing, when the session holds no access token, for example
        // when tokens were not saved at sign-in.
        if (string.IsNullOrEmpty(userAccessToken))
        {
            this.logger.LogWarning("No access token found in the current user session");
            return null;
        }

        var mcpServerScope = this.mcpSettings.Value.McpServerScope;
        // A null, empty or whitespace-only scope skips the exchange entirely. The user's token is
        // then returned as is and is not cached.
        if (string.IsNullOrWhiteSpace(mcpServerScope))
        {
            // No scope configured, fall back to using the user's token directly
            this.logger.LogDebug("McpServerScope not configured — forwarding user token directly");
            return userAccessToken;
        }

        // Cache key is based on hash of the user token to ensure per-user isolation
        var cacheKey = "obo:mcp:" + ComputeTokenHash(userAccessToken);

        // The 55-minute expiry applies to whatever the factory returns. The factory itself may
        // replace it with a lifetime taken from the token response. The cancellation token
        // captured here belongs to the caller that first triggers the exchange for this key.
        return await this.cache.GetOrAddAsync(cacheKey, async () =>
        {
            return await this.ExchangeTokenAsync(userAccessToken, mcpServerScope, ct);
        }, DateTimeOffset.UtcNow.Add(DefaultTokenLifetime));
    }

    /// <summary>
    /// Performs the OBO token exchange with the authorization server.
    /// </summary>
    /// <param name="userAccessToken">The original user's access token.</param>
    /// <param name="mcpServerScope">The target scope for the exchanged token.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The exchanged access token for the MCP server.</returns>
    private async Task<string> ExchangeTokenAsync(
        string userAccessToken,
        string mcpServerScope,
        CancellationToken ct)
    {
        // The discovery document is fetched or reused by the configuration manager. Failures
        // surface as exceptions from this call.
        var config = await this.configManager.GetConfigurationAsync(ct);
        var tokenEndpoint = config.TokenEndpoint;

        if (string.IsNullOrEmpty(tokenEndpoint))
        {
            throw new InvalidOperationException("Token endpoint not found in OpenID Connect configuration.");
        }

        // Always use the current auth settings — they may have been refreshed
        // after this singleton was created.
        var currentAuthSettings = this.authSettings.CurrentValue;

        // This is a JWT-bearer grant with requested_token_use=on_behalf_of. The user's token is
        // sent as the assertion, and the client credentials identify this app.
        var requestParams = new Dictionary<string, string>
        {
            ["grant_type"] = "urn:ietf:params:oauth:grant-type:jwt-bearer",
            ["client_id"] = currentAuthSettings.ClientId,
            ["client_secret"] = currentAuthSettings.ClientSecret,
            ["assertion"] = userAccessToken,
            ["scope"] = mcpServerScope,
            ["requested_token_use"] = "on_behalf_of",
        };

        // This uses the factory's default unnamed client.
        var client = this.httpClientFactory.CreateClient();
        using var content = new FormUrlEncodedContent(requestParams);
        using var response = await client.PostAsync(tokenEndpoint, content, ct);

        var responseContent = await response.Content.ReadAsStringAsync(ct);

        // The body is read before the status check so the error code can be extracted on failure.
        if (!response.IsSuccessStatusCode)
        {
            var error = TryExtractErrorCode(responseContent);

            // Only the status and the OAuth error code are logged. The response body is not
            // logged.
            this.logger.LogError(
                "OBO token exchange failed: {StatusCode} {ErrorCode}",
                response.StatusCode,
                error);

            throw new InvalidOperationException(
                $"Failed to exchange token via OBO flow. Status: {response.StatusCode}. " +
                "Verify that the WebClient app registration has API permissions for the MCP server " +
                "and that admin consent has been granted.");
        }

        var tokenResponse = JsonSerializer.Deserialize<OboTokenResponse>(responseContent);

        // Deserialize returns null for a literal "null" body. The null-conditional covers that as
        // well as a missing or empty access_token.
        if (string.IsNullOrEmpty(tokenResponse?.AccessToken))
        {
            this.logger.LogError("OBO token exchange returned empty access token");
            throw new InvalidOperationException("OBO token exchange returned an empty access token.");
        }

        // Cache with expiration matching the token's lifetime (minus buffer)
        if (tokenResponse.ExpiresIn > 0)
        {
            var cacheDuration = TimeSpan.FromSeconds(tokenResponse.ExpiresIn) - ExpirationBuffer;
            // A lifetime of 120 seconds or less gives a zero or negative duration, so nothing is
            // re-added here. The same happens when expires_in is missing and deserializes as 0.
            if (cacheDuration > TimeSpan.Zero)
            {
                var cacheKey = "obo:mcp:" + ComputeTokenHash(userAccessToken);
                // This key must be built exactly as in GetAccessTokenAsync so the entry is written
                // under the same key. Its expiry then follows the token's lifetime instead of the
                // 55-minute default. For example, expires_in 3600 gives 3600 s − 120 s = 58
                // minutes.
                this.cache.Add(cacheKey, tokenResponse.AccessToken, DateTimeOffset.UtcNow.Add(cacheDuration));
            }
        }

        this.logger.LogDebug("Successfully exchanged token via OBO flow for MCP server");

        return tokenResponse.AccessToken;
    }

    /// <summary>
    /// Computes a truncated SHA-256 hash of the token for use as a cache key.
    /// Ensures per-user token isolation and prevents token leakage in cache keys.
    /// </summary>
    private static string ComputeTokenHash(string token)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(token));
        // Only the first 16 of the 32 SHA-256 bytes are kept, giving a 32-character lowercase hex
        // key (128 bits). The raw token is never placed in the key.
        return Convert.ToHexStringLower(bytes[..16]);
    }

    /// <summary>
    /// Safely extracts the <c>error</c> field from an OAuth error response.
    /// </summary>
    private static string? TryExtractErrorCode(string responseContent)
    {
        try
        {
            using var doc = JsonDocument.Parse(responseContent);
            // GetString throws if "error" is not a string. The catch below turns that, or a body
            // that is not JSON or is empty, into null.
            return doc.RootElement.TryGetProperty("error", out var error)
                ? error.GetString()
                : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Represents the OAuth 2.0 token response from the OBO endpoint.
    /// </summary>
    private sealed record OboTokenResponse(
        [property: JsonPropertyName("access_token")] string AccessToken,
        [property: JsonPropertyName("token_type")] string TokenType,
        [property: JsonPropertyName("expires_in")] int ExpiresIn);
}
