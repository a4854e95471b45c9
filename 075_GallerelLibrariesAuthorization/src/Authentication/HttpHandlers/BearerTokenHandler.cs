using System.Globalization;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.Libraries.Authorization.Authentication.HttpHandlers;

/// <summary>
/// Attaches the access token from the current Cookie session and refreshes it when needed.
/// </summary>
public class BearerTokenHandler : DelegatingHandler
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly AuthenticationSettingsModel _authenticationSettingsModel;
    private readonly ServicesSettingsModel _servicesSettingsModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="BearerTokenHandler"/> class.
    /// </summary>
    /// <param name="httpContextAccessor">Provides access to the current <see cref="HttpContext"/>.</param>
    /// <param name="httpClientFactory">Factory used to get HttpClient instances for token refresh.</param>
    /// <param name="authenticationSettingsModelSnapshot">Authentication settings (client id/secret, etc.).</param>
    /// <param name="servicesSettingsModelSnapshot">Service discovery model (e.g., identity provider metadata).</param>
    public BearerTokenHandler(
        IHttpContextAccessor httpContextAccessor,
        IHttpClientFactory httpClientFactory,
        IOptionsSnapshot<AuthenticationSettingsModel> authenticationSettingsModelSnapshot,
        IOptionsSnapshot<ServicesSettingsModel> servicesSettingsModelSnapshot
    )
    {
        _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _authenticationSettingsModel = authenticationSettingsModelSnapshot.Value ?? throw new ArgumentNullException(nameof(authenticationSettingsModelSnapshot));
        _servicesSettingsModel = servicesSettingsModelSnapshot.Value ?? throw new ArgumentNullException(nameof(servicesSettingsModelSnapshot));
    }

    /// <summary>
    /// Sends the request after injecting a valid access token.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Get a user access token
        var accessToken = await GetAccessToken();
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        return await base.SendAsync(request, cancellationToken);
    }

    /// <summary>
    /// Reads the token set saved in the cookie session. If the stored access token still has more
    /// than two minutes left, it is returned unchanged. Otherwise a refresh-token grant is sent to
    /// the identity provider, the new tokens are written back into the cookie, and the new access
    /// token is returned.
    /// </summary>
    private async Task<string> GetAccessToken()
    {
        // Get the expires_at value from the Cookie session
        var expiresAt = await (_httpContextAccessor.HttpContext?.GetTokenAsync("expires_at") ?? throw new ArgumentNullException("expires_at"));
        ArgumentNullException.ThrowIfNull(expiresAt, nameof(expiresAt));

        // The string parses both the round-trip "o" format written below and offset-bearing forms.
        // The parse uses InvariantCulture so that the server's culture cannot change how it is
        // read.
        var expiresAtDateTimeOffset = DateTimeOffset.Parse(expiresAt, CultureInfo.InvariantCulture);

        // If not expired (give 2 minutes Grace) return the access token
        if (expiresAtDateTimeOffset.AddMinutes(-2).ToUniversalTime() > DateTime.UtcNow)
        {
            // The null-forgiving operator only quiets the compiler. If the session holds no access
            // token, the header is built with a null value.
            return (await _httpContextAccessor.HttpContext.GetTokenAsync("access_token"))!;
        }

        // Get refresh token from the Cookie session, e.g., during AccessTokenSoonExpired
        var refreshToken = await _httpContextAccessor.HttpContext.GetTokenAsync("refresh_token");
        ArgumentNullException.ThrowIfNull(refreshToken, nameof(refreshToken));

        var client = _httpClientFactory.CreateClient();

        var wellKnownDocument = _servicesSettingsModel.IdentityProviderDiscoveryEndpoint;
        ArgumentNullException.ThrowIfNull(wellKnownDocument, nameof(wellKnownDocument));

        // Get the client id and secret from the configuration
        var clientId = _authenticationSettingsModel.ClientId;
        ArgumentNullException.ThrowIfNull(clientId, nameof(clientId));

        var clientSecret = _authenticationSettingsModel.ClientSecret;
        ArgumentNullException.ThrowIfNull(clientSecret, nameof(clientSecret));

        // The discovery document is fetched again on every refresh, because this handler keeps no
        // ConfigurationManager or cache. CancellationToken.None means the caller cannot cancel
        // this fetch.
        var openIdConnectConfiguration = await OpenIdConnectConfigurationRetriever.GetAsync(wellKnownDocument,
            new HttpDocumentRetriever { RequireHttps = _authenticationSettingsModel.RequireHttpsMetadata },
            CancellationToken.None);

        var refreshTokenRequestMessage = new HttpRequestMessage(HttpMethod.Post, openIdConnectConfiguration.TokenEndpoint)
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken },
                { "client_id", clientId },
                { "client_secret", clientSecret }
            })
        };

        using var refreshResponse = await client.SendAsync(refreshTokenRequestMessage);
        if (refreshResponse.IsSuccessStatusCode == false)
        {
            // Only the client id is put into the message. The secret and the refresh token are
            // never included.
            throw new Exception("Failed to refresh access token with Client id: " + clientId);
        }


        var refreshContent = await refreshResponse.Content.ReadAsStringAsync();
        // Values come back as JsonElement, so ToString() below gives the raw JSON text. A string
        // becomes its contents and a number such as 3600 becomes "3600".
        var tokenResponse = JsonSerializer.Deserialize<Dictionary<string, object>>(refreshContent);
        ArgumentNullException.ThrowIfNull(tokenResponse, nameof(tokenResponse));

        // The indexer throws KeyNotFoundException when "access_token" is absent. The same holds
        // for "expires_in" further down.
        var newAccessToken = tokenResponse["access_token"].ToString();

        // The "3600" fallback is used only if ToString() returns null. A missing key throws before
        // the fallback is reached.
        var expiresInValue = tokenResponse["expires_in"].ToString() ?? "3600";
        var expiresIn = int.Parse(expiresInValue);
        // The expiry is taken from the local clock after the response arrives. For example, with
        // expires_in 3600 received at 10:00:00 UTC, the stored value is 11:00:00 UTC in "o"
        // format.
        var newExpiresAt = DateTime.UtcNow.AddSeconds(expiresIn);

        // Update the Cookie session with the new access token and refresh tokens
        var updatedTokens = new List<AuthenticationToken>
        {
            new AuthenticationToken
            {
                Name = "id_token",
                Value = tokenResponse.TryGetValue("id_token", out var idToken)
                    ? idToken.ToString()!
                    : (await _httpContextAccessor.HttpContext.GetTokenAsync("id_token"))!
            },
            new AuthenticationToken
            {
                Name = "access_token",
                Value = newAccessToken!
            },
            new AuthenticationToken
            {
                Name = "refresh_token",
                Value = tokenResponse.TryGetValue("refresh_token", out var newRefreshToken)
                    ? newRefreshToken.ToString()!
                    : refreshToken
            },
            new AuthenticationToken
            {
                Name = "expires_at",
                Value = newExpiresAt.ToString("o", CultureInfo.InvariantCulture)
            }
        };

        // The current cookie ticket is re-read so that the principal and its properties are kept
        // when the new tokens are stored.
        var authResult = await _httpContextAccessor.HttpContext.AuthenticateAsync("Cookies");
        ArgumentNullException.ThrowIfNull(authResult, nameof(authResult));
        if (authResult.Properties != null)
        {
            authResult.Properties.StoreTokens(updatedTokens);
        }

        // Signing in again re-issues the cookie with the updated tokens, so the next call sees the
        // new "expires_at". This only works if the response headers have not already been sent.
        await _httpContextAccessor.HttpContext.SignInAsync("Cookies", authResult.Principal!, authResult?.Properties!);

        // Return the new access token
        return newAccessToken;
    }
}
