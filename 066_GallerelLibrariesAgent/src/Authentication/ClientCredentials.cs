using System.Net.Http.Headers;
using System.Text.Json;

using Microsoft.Extensions.Configuration;

namespace Gallerel.Libraries.Agent.Authentication;

/// <summary>
/// The OAuth 2.0 client credentials an agent presents to the Gallerel Web API: its client id and
/// secret, the identity provider's discovery document and the scopes to ask for.
/// </summary>
public sealed record ClientCredentialsRequest(string ClientId, string ClientSecret, Uri DiscoveryEndpoint, string? Scopes = null);

/// <summary>
/// Reads the agent's own Web API credentials from configuration: <c>Authentication:ClientId</c>,
/// <c>Authentication:ClientSecret</c>, <c>Authentication:Scopes</c> and
/// <c>services:identity-provider-discovery-endpoint:http:0</c> (https first).
/// </summary>
public static class GallerelApiCredentials
{
    /// <summary>
    /// The credentials, or <see langword="null"/> when the agent has none (no client id, no secret or
    /// no identity provider), so its requests go out without a token.
    /// </summary>
    public static ClientCredentialsRequest? Read(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var clientId = configuration["Authentication:ClientId"];
        var clientSecret = configuration["Authentication:ClientSecret"];
        var discovery = configuration["services:identity-provider-discovery-endpoint:https:0"];
        if (string.IsNullOrWhiteSpace(discovery))
            discovery = configuration["services:identity-provider-discovery-endpoint:http:0"];

        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret) ||
            !Uri.TryCreate(discovery, UriKind.Absolute, out var discoveryEndpoint))
            return null;

        return new ClientCredentialsRequest(clientId, clientSecret, discoveryEndpoint, configuration["Authentication:Scopes"]);
    }
}

/// <summary>
/// The HTTP side of the client credentials grant, on an <see cref="HttpClient"/> it owns and
/// disposes: it reads the token endpoint from the discovery document and posts the grant there.
/// </summary>
public sealed class OwnedHttpClientTokenEndpointClient : IDisposable
{
    private readonly HttpClient _httpClient;

    public OwnedHttpClientTokenEndpointClient(TimeSpan? tokenRequestTimeout = null, Func<HttpMessageHandler?>? httpMessageHandlerFactory = null)
    {
        var handler = httpMessageHandlerFactory?.Invoke();
        _httpClient = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: true);
        _httpClient.Timeout = tokenRequestTimeout ?? TimeSpan.FromSeconds(10);
    }

    /// <summary>
    /// Posts the grant and returns the response's <c>access_token</c>; a failed request or a
    /// response without a token throws <see cref="HttpRequestException"/>.
    /// </summary>
    public async Task<(string AccessToken, int ExpiresIn)> RequestTokenAsync(ClientCredentialsRequest credentials, CancellationToken cancellationToken = default)
    {
        using var discovery = await GetJsonAsync(new HttpRequestMessage(HttpMethod.Get, credentials.DiscoveryEndpoint), cancellationToken).ConfigureAwait(false);
        var tokenEndpoint = discovery.RootElement.TryGetProperty("token_endpoint", out var endpoint) ? endpoint.GetString() : null;
        if (string.IsNullOrWhiteSpace(tokenEndpoint))
            throw new HttpRequestException($"The discovery document {credentials.DiscoveryEndpoint} names no token_endpoint.");

        var form = new Dictionary<string, string> { ["grant_type"] = "client_credentials" };
        if (!string.IsNullOrWhiteSpace(credentials.Scopes))
            form["scope"] = credentials.Scopes;

        var request = new HttpRequestMessage(HttpMethod.Post, tokenEndpoint) { Content = new FormUrlEncodedContent(form) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{Uri.EscapeDataString(credentials.ClientId)}:{Uri.EscapeDataString(credentials.ClientSecret)}")));

        using var token = await GetJsonAsync(request, cancellationToken).ConfigureAwait(false);
        var accessToken = token.RootElement.TryGetProperty("access_token", out var value) ? value.GetString() : null;
        if (string.IsNullOrEmpty(accessToken))
            throw new HttpRequestException($"The token endpoint {tokenEndpoint} returned no access_token.");

        var expiresIn = token.RootElement.TryGetProperty("expires_in", out var expires) && expires.TryGetInt32(out var seconds) ? seconds : 0;
        return (accessToken, expiresIn);
    }

    private async Task<JsonDocument> GetJsonAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        using (request)
        {
            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{request.Method} {request.RequestUri} returned {(int)response.StatusCode}: {body}", null, response.StatusCode);

            return JsonDocument.Parse(body);
        }
    }

    public void Dispose() => _httpClient.Dispose();
}

/// <summary>
/// Hands out access tokens for client credentials, reusing a token until a minute before it
/// expires.
/// </summary>
public sealed class ClientCredentialsTokenService(OwnedHttpClientTokenEndpointClient tokenEndpointClient)
{
    private readonly Dictionary<ClientCredentialsRequest, (string Token, DateTimeOffset ReuseUntil)> _tokens = [];

    public async Task<string> GetAccessTokenAsync(ClientCredentialsRequest credentials, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(credentials);

        lock (_tokens)
        {
            if (_tokens.TryGetValue(credentials, out var cached) && cached.ReuseUntil > DateTimeOffset.UtcNow)
                return cached.Token;
        }

        var (accessToken, expiresIn) = await tokenEndpointClient.RequestTokenAsync(credentials, cancellationToken).ConfigureAwait(false);

        lock (_tokens)
            _tokens[credentials] = (accessToken, DateTimeOffset.UtcNow.AddSeconds(Math.Max(expiresIn - 60, 0)));

        return accessToken;
    }
}
