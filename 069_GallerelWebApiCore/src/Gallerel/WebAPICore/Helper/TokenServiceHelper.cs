namespace Gallerel.WebAPICore.Helper;
using System.Net.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.WebApiCore.ApiControllers;
using Newtonsoft.Json;

public static class TokenServiceHelper
{
    /// <summary>
    /// One client is shared by every call so connections are reused; its default headers are
    /// therefore shared state across callers.
    /// </summary>
    private static readonly HttpClient client = new();


    public static async Task<string> GetAccessTokenAsync(ClientCredentialsAuth authentication)
    {
        // The header is added only once because the client outlives each call; adding it every
        // time would repeat the value.
        if (!client.DefaultRequestHeaders.Contains("Accept"))
        {
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        }

        var response = await client.GetAsync(authentication.OpenIdEndpointConfiguration);
        response.EnsureSuccessStatusCode();

        var responseString = await response.Content.ReadAsStringAsync();

        // Only the token_endpoint field is read; other fields in the discovery document are
        // ignored.
        var openIdConfig = JsonConvert.DeserializeObject<OpenIdConnectConfiguration>(responseString);
        var tokenEndpoint = openIdConfig.TokenEndpoint;

        if (string.IsNullOrEmpty(tokenEndpoint))
        {
            throw new Exception("Token endpoint not found");
        }

        var requestData = new FormUrlEncodedContent(
        [
            new KeyValuePair<string, string>("grant_type", "client_credentials"),
            new KeyValuePair<string, string>("client_id", authentication.ClientId),
            new KeyValuePair<string, string>("client_secret", authentication.ClientSecret),
        ]);

        // The token request posts to the address found in discovery, never to a configured one.
        response = await client.PostAsync(tokenEndpoint, requestData);
        response.EnsureSuccessStatusCode();

        responseString = await response.Content.ReadAsStringAsync();
        var tokenResponse = JsonConvert.DeserializeObject<MessageController.TokenResponse>(responseString);

        return tokenResponse.AccessToken;
    }

    public static string GetABasicAuthToken(BasicAuth authentication)
    {
        // ASCII encoding turns non-ASCII characters in the user name or password into '?', so such
        // credentials yield a different token.
        var authToken = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"{authentication.Username}:{authentication.Password}"));

        return authToken;
    }

    private class OpenIdConnectConfiguration
    {
        [JsonProperty("token_endpoint")]
        public string TokenEndpoint { get; set; }
    }
}
