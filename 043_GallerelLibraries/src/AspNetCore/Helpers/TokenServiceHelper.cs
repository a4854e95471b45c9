/*
 * Produces Authorization values for outgoing HTTP calls. For client-credentials auth it reads the
 * token endpoint from an OpenID discovery document, posts the client credentials there as a form,
 * and deserializes the reply into a TokenResponse. For Basic auth it Base64-encodes
 * "username:password". GetAuthenticationToken picks the path by the authentication's runtime type
 * and adds the scheme prefix. A static HttpClient is shared by every call that doesn't pass its
 * own.
 */
namespace Gallerel.AspNetCore.Helpers;
using System.Net.Http;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Newtonsoft.Json;

public static class TokenServiceHelper
{
    /// <summary>
    /// Default headers set on this shared instance apply to every later request sent through it,
    /// including GetAuthenticationToken calls made without an httpClient.
    /// </summary>
    private static readonly HttpClient client = new();

    private static readonly object headerLock = new();


    public static async Task<string> GetAccessTokenAsync(ClientCredentialsAuth authentication)
    {
        // Holding the lock makes the check and the add one step, so concurrent callers add the
        // Accept header only once.
        lock (headerLock)
        {
            if (!client.DefaultRequestHeaders.Contains("Accept"))
            {
                client.DefaultRequestHeaders.Add("Accept", "application/json");
            }
        }

        // With CancellationToken.None, neither request made here can be cancelled.
        var tokenResponse = await GetTokenResponseAsync(authentication, client, CancellationToken.None);

        return tokenResponse.AccessToken;
    }

    /// <summary>
    /// Finds the token endpoint in the OpenID discovery document and asks it for a client-credentials
    /// token, sending the scope when one is set.
    /// </summary>
    public static async Task<TokenResponse> GetTokenResponseAsync(ClientCredentialsAuth authentication, HttpClient client, CancellationToken cancellationToken)
    {
        var response = await client.GetAsync(authentication.OpenIdEndpointConfiguration, cancellationToken);
        // A non-success status throws here, before the body is read.
        response.EnsureSuccessStatusCode();

        var responseString = await response.Content.ReadAsStringAsync(cancellationToken);

        var openIdConfig = JsonConvert.DeserializeObject<OpenIdConnectConfiguration>(responseString);
        var tokenEndpoint = openIdConfig.TokenEndpoint;

        // A null or empty token_endpoint stops the flow before any credentials are sent.
        if (string.IsNullOrEmpty(tokenEndpoint))
        {
            throw new Exception("Token endpoint not found");
        }

        var requestData = new FormUrlEncodedContent(
        [
            new KeyValuePair<string, string>("grant_type", "client_credentials"),
            new KeyValuePair<string, string>("client_id", authentication.ClientId),
            new KeyValuePair<string, string>("client_secret", authentication.ClientSecret),
            .. string.IsNullOrEmpty(authentication.Scope) ? [] : new[] { new KeyValuePair<string, string>("scope", authentication.Scope) },
        ]);

        response = await client.PostAsync(tokenEndpoint, requestData, cancellationToken);
        response.EnsureSuccessStatusCode();

        responseString = await response.Content.ReadAsStringAsync(cancellationToken);
        var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseString);

        return tokenResponse;
    }

    /// <summary>
    /// The Authorization value for an enabled OAuth (client credentials) or Basic authentication, with
    /// its scheme ("Bearer ...", "Basic ...") unless includeScheme is false; null when none applies.
    /// </summary>
    public static async Task<string> GetAuthenticationToken(Authentication authentication, bool includeScheme = true, HttpClient httpClient = null, CancellationToken cancellationToken = default)
    {
        // Returns without any network call for null or disabled settings.
        if (authentication is null || !authentication.Enabled)
        {
            return null;
        }

        switch (authentication)
        {
            case ClientCredentialsAuth clientCredentials:
                var tokenResponse = await GetTokenResponseAsync(clientCredentials, httpClient ?? client, cancellationToken);
                return includeScheme ? $"Bearer {tokenResponse.AccessToken}" : tokenResponse.AccessToken;
            case BasicAuth basic:
                var basicToken = GetABasicAuthToken(basic);
                return includeScheme ? $"Basic {basicToken}" : basicToken;
            // Authentication subtypes other than these two yield null.
            default:
                return null;
        }
    }

    public static string GetABasicAuthToken(BasicAuth authentication)
    {
        // Username "a" and Password "b" give "a:b", whose ASCII bytes encode to "YTpi"; characters
        // outside ASCII become '?'.
        var authToken = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"{authentication.Username}:{authentication.Password}"));

        return authToken;
    }

    /// <summary>
    /// Only token_endpoint is mapped, so other discovery fields are ignored.
    /// </summary>
    private class OpenIdConnectConfiguration
    {
        [JsonProperty("token_endpoint")]
        public string TokenEndpoint { get; set; }
    }
}
