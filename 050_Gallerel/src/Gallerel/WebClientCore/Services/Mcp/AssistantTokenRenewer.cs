/*
 * Builds a per-connection AssistantSessionTokens from the tokens saved with the request's
 * authentication, and renews it on demand with an OAuth refresh_token grant. RenewAsync finds the
 * token endpoint through the host's keyed OpenID Connect configuration manager and posts the
 * refresh token with the client credentials from the current authentication settings. It turns the
 * reply into an AssistantTokenSet. An invalid_grant answer returns null so the session continues
 * as anonymous, while any other refusal, or a reply without an access token, throws.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;

using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// A renewed access token from the identity provider, with the refresh token to persist into the
/// authentication cookie (the one sent, when the identity provider issues none of its own).
/// </summary>
public sealed record AssistantTokenSet(string AccessToken, string RefreshToken, DateTimeOffset ExpiresAt);

/// <summary>
/// Seeds an <see cref="AssistantSessionTokens"/> from an HTTP request's authentication tokens and
/// renews it against the identity provider's <c>token_endpoint</c> with the refresh token.
/// </summary>
public sealed class AssistantTokenRenewer
{
    public AssistantTokenRenewer(
        IServiceProvider services,
        IOptionsMonitor<AuthenticationSettingsModel> authSettings,
        IHttpClientFactory httpClientFactory,
        ILogger<AssistantSessionTokens> sessionLogger)
    {
        this.services = services;
        this.authSettings = authSettings;
        this.httpClientFactory = httpClientFactory;
        this.sessionLogger = sessionLogger;
    }

    /// <summary>Creates the live session for one connection from the request's authentication tokens.</summary>
    public async Task<AssistantSessionTokens> ForConnectionAsync(HttpContext context)
    {
        // A missing expires_at leaves the expiry null, which AssistantSessionTokens treats as
        // never expiring while an access token exists; a value that does not parse throws
        // FormatException.
        string? expiresAt = await context.GetTokenAsync("expires_at");

        return new AssistantSessionTokens(
            await context.GetTokenAsync("access_token"),
            await context.GetTokenAsync("refresh_token"),
            expiresAt is not null ? DateTimeOffset.Parse(expiresAt, CultureInfo.InvariantCulture) : null,
            this,
            this.sessionLogger);
    }

    /// <summary>
    /// Renews the access token against the identity provider. Null means it can no longer be
    /// renewed (the identity provider answered <c>invalid_grant</c>); any other failure throws.
    /// </summary>
    public async Task<AssistantTokenSet?> RenewAsync(string refreshToken, CancellationToken ct)
    {
        // Looked up on each renewal; the configuration manager caches the discovery document, so
        // GetConfigurationAsync need not fetch it every time.
        var configManager = this.services.GetRequiredKeyedService<ConfigurationManager<OpenIdConnectConfiguration>>(ConfigurationManagerKey);

        var tokenEndpoint = (await configManager.GetConfigurationAsync(ct)).TokenEndpoint;

        if (string.IsNullOrEmpty(tokenEndpoint))
        {
            throw new InvalidOperationException("The identity provider's discovery document has no token endpoint.");
        }

        // CurrentValue is read per renewal, so a changed ClientId or ClientSecret applies to the
        // next renewal without a restart.
        var settings = this.authSettings.CurrentValue;

        // The grant is sent form-encoded, with the client credentials in the body rather than in
        // an Authorization header.
        using var response = await this.httpClientFactory.CreateClient().PostAsync(tokenEndpoint, new FormUrlEncodedContent(
            new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["client_id"] = settings.ClientId!,
                ["client_secret"] = settings.ClientSecret!
            }), ct);

        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            var error = ErrorCode(body);

            // Only invalid_grant means the refresh token can no longer be used; any other answer
            // throws, for example "400 invalid_client", so a misconfiguration does not quietly
            // drop the user to anonymous.
            return error == "invalid_grant" ? null :
                throw new InvalidOperationException($"The identity provider did not renew the sign-in: {(int)response.StatusCode} {error ?? "(no OAuth error code)"}.");
        }

        var tokens = JsonSerializer.Deserialize<TokenResponse>(body);

        if (string.IsNullOrEmpty(tokens?.AccessToken))
        {
            throw new InvalidOperationException("The identity provider renewed the sign-in without an access token.");
        }

        // The sent refresh token is kept when the provider issues no new one. expires_in 3600
        // gives now plus one hour, while a negative or missing expires_in (which deserializes as
        // 0) gives now, so the next call renews again.
        return new AssistantTokenSet(
            tokens.AccessToken,
            string.IsNullOrEmpty(tokens.RefreshToken) ? refreshToken : tokens.RefreshToken,
            DateTimeOffset.UtcNow.AddSeconds(Math.Max(tokens.ExpiresIn, 0)));
    }

    /// <summary>The OAuth error code of the identity provider's error response, when the body has one.</summary>
    private static string? ErrorCode(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);

            // Returns the error field only when the body is a JSON object whose error is a string;
            // any other body, including one that is not JSON, gives null.
            return document.RootElement.ValueKind == JsonValueKind.Object &&
                   document.RootElement.TryGetProperty("error", out var error) &&
                   error.ValueKind == JsonValueKind.String
                ? error.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>The response of the identity provider's token endpoint when renewing a sign-in.</summary>
    private sealed record TokenResponse(
        [property: JsonPropertyName("access_token")] string? AccessToken,
        [property: JsonPropertyName("refresh_token")] string? RefreshToken,
        [property: JsonPropertyName("expires_in")] int ExpiresIn);

    /// <summary>The service key under which the host registers its OpenID Connect configuration manager.</summary>
    public const string ConfigurationManagerKey = "webClientAuthSettings";

    private readonly IServiceProvider services;
    private readonly IOptionsMonitor<AuthenticationSettingsModel> authSettings;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<AssistantSessionTokens> sessionLogger;
}
