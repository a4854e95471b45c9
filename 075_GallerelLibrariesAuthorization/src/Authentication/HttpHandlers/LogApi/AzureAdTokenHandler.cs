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
public class AzureAdTokenHandler : DelegatingHandler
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

    private readonly IHttpClientFactory _httpClientFactory;

    private readonly AuthenticationSettingsModel _azureAdSettings;

    private readonly OpenIdConnectConfiguration _openIdConnectConfiguration;


    /// <summary>
    /// Initializes a new instance of the <see cref="AzureAdTokenHandler"/> class.
    /// </summary>
    /// <param name="httpContextAccessor">The HTTP context accessor.</param>
    /// <param name="httpClientFactory">The HTTP client factory.</param>
    /// <param name="azureAdSettings">The Azure AD settings.</param>
    /// <param name="openIdConnectConfiguration">The OpenID Connect configuration.</param>
    public AzureAdTokenHandler(
        IHttpContextAccessor httpContextAccessor,
        IHttpClientFactory httpClientFactory,
        IOptionsSnapshot<AuthenticationSettingsModel> azureAdSettings,
        OpenIdConnectConfiguration openIdConnectConfiguration
    )
    {
        _httpClientFactory = httpClientFactory;
        _azureAdSettings = azureAdSettings.Value;
        _openIdConnectConfiguration = openIdConnectConfiguration;
    }

    /// <summary>
    /// Sends an HTTP request with an Authorization header using the Azure AD client credentials flow.
    /// </summary>
    /// <param name="request">The outgoing HTTP request.</param>
    /// <param name="cancellationToken">Propagates notification that operations should be canceled.</param>
    /// <returns>A task returning the response for the request.</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A new client-credentials token is requested for every outgoing request, because this
        // handler does not cache the token or use ExpiresIn.
        var client = _httpClientFactory.CreateClient();

        // Scopes are joined with a single space, which is the separator for OAuth 2.0 scope
        // values. For example, ["a", "b"] becomes "a b".
        var scope = string.Join(" ", _azureAdSettings.Scopes);

        var parameters = new Dictionary<string, string>
        {
            { "client_id", _azureAdSettings.ClientId },
            { "client_secret", _azureAdSettings.ClientSecret },
            { "scope", scope },
            { "grant_type", "client_credentials" }
        };

        // TokenEndpoint comes from an OpenIdConnectConfiguration resolved through DI when the
        // handler is built. This handler never fetches discovery metadata itself.
        var response = await client.PostAsync(_openIdConnectConfiguration.TokenEndpoint, new FormUrlEncodedContent(parameters), cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            // Deserialize the response content
            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            // If "access_token" is absent from the JSON, AccessToken stays as its empty-string
            // default. The request is then sent with an empty Bearer value.
            var accessTokenData = JsonSerializer.Deserialize<TokenResponse>(content);

            ArgumentNullException.ThrowIfNull(accessTokenData, "Access token data is null");

            // Set the token in the request header
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessTokenData.AccessToken);

            // Call the protected API with the access token
            return await base.SendAsync(request, cancellationToken);
        }

        // Handle failure
        var errorResponse = await response.Content.ReadAsStringAsync(cancellationToken);

        // ReSharper disable once LocalizableElement
        throw new UnauthorizedAccessException("Failed to get token from IDP to call the Log Api");
    }
}
