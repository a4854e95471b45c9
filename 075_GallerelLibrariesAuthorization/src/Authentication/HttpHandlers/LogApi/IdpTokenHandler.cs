using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.Libraries.Authorization.Authentication.HttpHandlers.LogApi;

/// <summary>
/// Handler for injecting IDP token, ususally Azure AD token, into the request headers for the Log Api endpoints.
/// </summary>
public class IdpTokenHandler : DelegatingHandler
{
    /// <summary>
    /// Represents a token response received from an Azure AD token endpoint,
    /// containing the access token, expiration time and token type.
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// Gets or sets the duration for which the access token is valid, in seconds.
        /// </summary>
        [JsonPropertyName("expires_in")]
        public long ExpiresIn { get; set; }

        /// <summary>
        /// Gets or sets the access token issued by Azure AD. This value will never be null.
        /// </summary>
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the token type returned by Azure AD. This value will never be null.
        /// </summary>
        [JsonPropertyName("token_type")]
        public string TokenType { get; set; } = string.Empty;
    }

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly AuthenticationSettingsModel _identityProviderSettings;
    private readonly OpenIdConnectConfiguration _openIdConnectConfiguration;


    /// <summary>
    /// Initializes a new instance of the <see cref="IdpTokenHandler"/> class.
    /// </summary>
    /// <param name="httpContextAccessor">The HTTP context accessor.</param>
    /// <param name="httpClientFactory">The HTTP client factory.</param>
    /// <param name="identityProviderSettings">The IDP settings.</param>
    /// <param name="openIdConnectConfiguration">The OpenID Connect configuration.</param>
    public IdpTokenHandler(
        IHttpContextAccessor httpContextAccessor,
        IHttpClientFactory httpClientFactory,
        IOptionsSnapshot<AuthenticationSettingsModel> identityProviderSettings,
        OpenIdConnectConfiguration openIdConnectConfiguration
    )
    {
        _httpContextAccessor = httpContextAccessor;
        _httpClientFactory = httpClientFactory;
        _identityProviderSettings = identityProviderSettings.Value;
        _openIdConnectConfiguration = openIdConnectConfiguration;
    }

    /// <summary>
    /// Sends an HTTP request with an Authorization header using the IDP client credentials flow.
    /// </summary>
    /// <param name="request">The outgoing HTTP request.</param>
    /// <param name="cancellationToken">Propagates notification that operations should be canceled.</param>
    /// <returns>A task returning the response for the request.</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var client = _httpClientFactory.CreateClient();

        // The scope is fixed here and does not come from the settings. Only the client id and
        // secret are configurable.
        var scope = "api://00000000-0000-0000-0000-000000000000/.default";

        var parameters = new Dictionary<string, string>
        {
            { "client_id", _identityProviderSettings.ClientId },
            { "client_secret", _identityProviderSettings.ClientSecret },
            { "scope", scope },
            { "grant_type", "client_credentials" }
        };

        var response = await client.PostAsync(_openIdConnectConfiguration.TokenEndpoint, new FormUrlEncodedContent(parameters), cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            // The try block covers both the token parsing and the downstream send. Only a token
            // body that cannot be read as a token is swallowed; a cancellation or a failure in
            // the inner handler reaches the caller unchanged.
            try
            {
                // Deserialize the response content
                var content = await response.Content.ReadAsStringAsync(cancellationToken);
                var accessTokenData = JsonSerializer.Deserialize<TokenResponse>(content);

                ArgumentNullException.ThrowIfNull(accessTokenData, "Access token data is null");

                // Set the token in the request header
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessTokenData.AccessToken);

                // Call the protected API with the access token
                return await base.SendAsync(request, cancellationToken);
            }
            catch (Exception ex) when (ex is JsonException or ArgumentNullException)
            {
                // ignored intentionally
            }
        }

        // Handle failure
        await response.Content.ReadAsStringAsync(cancellationToken);

        // ReSharper disable once LocalizableElement
        throw new UnauthorizedAccessException("Failed to get token from IDP to call the Log Api");
    }
}
