/*
 * SendRequest builds each call, asks GetAccessToken for a bearer token of the given AzureApiType,
 * and turns every failure into the returned ApiResponse. Tokens live in one dictionary shared by
 * all three lazily built API wrappers and guarded by a lock. One HttpClient serves both token and
 * API calls. Set endpoints, Proxy and Timeout before first use, since the wrappers and the client
 * read them only once.
 */
using System.Net;
using System.Net.Http;
using System.Text;

using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Connections.Abstracts;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;

namespace Gallerel.Libraries.Azure.Connections;

/// <summary>
/// One service principal (tenant, client id, secret); gets a client-credentials token per API type
/// and sends each request with it as bearer token. The endpoints are settings, defaulting to public Azure.
/// </summary>
public class AzureApiConnection : IAzureApiConnection
{
    /// <summary>
    /// Token and its absolute expiry per API type; every read and write is done under a lock on
    /// this dictionary.
    /// </summary>
    private readonly Dictionary<AzureApiType, (string Token, DateTimeOffset ExpiresOn)> _tokens = new();
    private AzureManagmentApi _managment;
    private AzureEventHubApi _eventHub;
    private AzureApplicationInsightsApi _applicationInsights;
    private HttpClient _httpClient;

    public AzureApiConnection(string tenantId, string clientId, string clientSecret)
    {
        TenantId = tenantId;
        ClientId = clientId;
        ClientSecret = clientSecret;
    }

    public string TenantId { get; }
    public string ClientId { get; }
    public string ClientSecret { get; }

    /// <summary>
    /// Seconds.
    /// </summary>
    public int? Timeout { get; set; }
    public bool Debug { get; set; }
    public IWebProxy Proxy { get; set; }

    public string ManagementEndpoint { get; set; } = "https://management.azure.com/";
    public string ApplicationInsightsEndpoint { get; set; } = "https://api.applicationinsights.io/";
    public string AuthorityHost { get; set; } = "https://login.microsoftonline.com/";

    /// <summary>
    /// The wrapper keeps the endpoint it got on first access; a later ManagementEndpoint change
    /// only reaches token scopes, not this wrapper.
    /// </summary>
    public AzureManagmentApi Managment => _managment ??= new AzureManagmentApi(this, ManagementEndpoint);
    public AzureEventHubApi EventHub => _eventHub ??= new AzureEventHubApi(this);
    public AzureApplicationInsightsApi ApplicationInsights => _applicationInsights ??= new AzureApplicationInsightsApi(this, ApplicationInsightsEndpoint);

    /// <summary>
    /// Sends the request, with a bearer token for the API type (none for AzureApiType.None).
    /// A failed call is returned, not thrown: Exception set, StatusCode 0 when no response came.
    /// </summary>
    public ApiResponse SendRequest(IApiRequest request, AzureApiType azureApiType)
    {
        var response = new ApiResponse { Request = request, Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };

        try
        {
            // The enum name of the request method becomes the HTTP verb.
            var message = new HttpRequestMessage(new HttpMethod(request.Method.ToString()), request.Uri);

            if (request.Body != null)
                message.Content = new StringContent(request.Body, Encoding.UTF8, "application/json");

            // A failed or unsupported token request throws inside the try, so it comes back as the
            // response's Exception.
            if (azureApiType != AzureApiType.None)
                message.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", GetAccessToken(azureApiType));

            foreach (var header in request.Headers ?? new Dictionary<string, string>())
            {
                // Content headers (Content-Type) belong to the body.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    // The request headers refuse content headers; removing first lets a caller's
                    // Content-Type replace the one StringContent set, and without a body such a
                    // header is dropped.
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            using var httpResponse = GetHttpClient().SendAsync(message).GetAwaiter().GetResult();

            response.StatusCode = httpResponse.StatusCode;
            response.Body = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            // Content headers come last, so on a repeated name they win; several values are joined
            // with commas.
            foreach (var header in httpResponse.Headers.Concat(httpResponse.Content.Headers))
                response.Headers[header.Key] = string.Join(",", header.Value);

            // StatusCode, Body and Headers stay filled when Exception is set here.
            if (!httpResponse.IsSuccessStatusCode)
                response.Exception = new HttpRequestException($"{(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase}");
        }
        catch (Exception ex)
        {
            response.Exception = ex;
        }

        return response;
    }

    /// <summary>
    /// Cached until five minutes before it expires.
    /// </summary>
    public string GetAccessToken(AzureApiType azureApiType)
    {
        // The lock is held across the token request, so concurrent callers wait for one fetch.
        lock (_tokens)
        {
            // Example: expires_in 3600 sets ExpiresOn one hour ahead, so the token is reused for
            // 55 minutes, then fetched again.
            if (_tokens.TryGetValue(azureApiType, out var cached) && cached.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5))
                return cached.Token;

            // Event Hubs has a fixed resource; None and any other type throw.
            var resource = azureApiType switch
            {
                AzureApiType.Managment => ManagementEndpoint,
                AzureApiType.EventHubs => "https://eventhubs.azure.net/",
                AzureApiType.APPLICATIONINSIGHTS => ApplicationInsightsEndpoint,
                _ => throw new ArgumentException($"No token for API type {azureApiType}")
            };

            // The scope is the resource without its trailing slash plus "/.default".
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", ClientId },
                { "client_secret", ClientSecret },
                { "scope", resource.TrimEnd('/') + "/.default" }
            });

            using var httpResponse = GetHttpClient().PostAsync($"{AuthorityHost.TrimEnd('/')}/{TenantId}/oauth2/v2.0/token", form).GetAwaiter().GetResult();
            var body = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            // Nothing is cached on failure, so the next call retries.
            if (!httpResponse.IsSuccessStatusCode)
                throw new InvalidOperationException($"Failed to obtain the access token for {resource}: {(int)httpResponse.StatusCode} {body}");

            var json = JObject.Parse(body);
            var token = (string)json["access_token"];
            _tokens[azureApiType] = (token, DateTimeOffset.UtcNow.AddSeconds((double)json["expires_in"]));

            return token;
        }
    }

    /// <summary>
    /// The next GetAccessToken fetches a new token, whatever the old one's expiry.
    /// </summary>
    public void ForceNewAuthenticationToken(AzureApiType azureApiType)
    {
        lock (_tokens)
        {
            _tokens.Remove(azureApiType);
        }
    }

    private HttpClient GetHttpClient()
    {
        if (_httpClient == null)
        {
            // With no Proxy, UseProxy is false and no proxy is used; later Proxy or Timeout
            // changes do not reach this client.
            _httpClient = new HttpClient(new HttpClientHandler { Proxy = Proxy, UseProxy = Proxy != null });

            if (Timeout.HasValue)
                _httpClient.Timeout = TimeSpan.FromSeconds(Timeout.Value);
        }

        return _httpClient;
    }
}

/// <summary>
/// Passes AzureApiType.Managment, the type GetAccessToken maps to the management endpoint's token
/// scope.
/// </summary>
public class AzureManagmentApi : Azure_Api
{
    public AzureManagmentApi(AzureApiConnection azureApiConnection, string baseUrl)
        : base(azureApiConnection, baseUrl, AzureApiType.Managment)
    {
    }
}

public class AzureApplicationInsightsApi : Azure_Api
{
    public AzureApplicationInsightsApi(AzureApiConnection azureApiConnection, string baseUrl)
        : base(azureApiConnection, baseUrl, AzureApiType.APPLICATIONINSIGHTS)
    {
    }
}
