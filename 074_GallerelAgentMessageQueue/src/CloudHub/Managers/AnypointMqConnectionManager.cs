/*
 * Wraps one message-queue account as a small synchronous HTTP client. Each public verb method
 * builds a base URL for the chosen API kind (admin, stats or the regional messaging API), appends
 * the caller's relative path and hands off to SendRequest. SendRequest gets an Authorization
 * header from GetToken, which caches a bearer token in instance fields, and falls back to Basic
 * credentials when no token can be obtained. Failures are returned inside ApiResponse rather than
 * thrown.
 */
using Gallerel.Agent.MessageQueue.CloudHub.Model;
using Gallerel.Agent.MessageQueue.CloudHub.Shared;

using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Gallerel.Agent.MessageQueue.CloudHub.Managers;

public class AnypointMqConnectionManager
{
    /// <summary>
    /// Timeout starts null, so CreateHttpClient applies its 100-second default until a caller sets
    /// it.
    /// </summary>
    public AnypointMqConnectionManager(
        string authId,
        string authSecret,
        string organizationId,
        string environment,
        string environmentId,
        string regionId,
        IHttpClientFactory httpClientFactory,
        bool useConnectedApps = false,
        bool isEuPanel = false)
    {
        this.Timeout = null;

        _authId = authId;
        _authSecret = authSecret;
        _environment = environment;
        _organizationId = organizationId;
        _environmentId = environmentId;
        _regionId = regionId;
        _useConnectedApps = useConnectedApps;

        _isEuPanel = isEuPanel;
        _httpClientFactory = httpClientFactory;

        // This name is used only for the Basic fallback: authId "svc" with environment "Sandbox"
        // gives "svc@Sandbox", and a null environment leaves just "svc".
        _fullUserName = _environment is not null
            ? _authId + "@" + _environment
            : _authId;
    }

    /// <summary>
    /// The base URL always ends in "/", so requestUri should be relative with no leading slash,
    /// e.g. "destinations". The empty body means CreateRequest attaches no content.
    /// </summary>
    public ApiResponse GetRequest(string requestUri, AnypointMqAPIType type)
    {
        string url = GetBaseUri(type, _regionId, _organizationId, _environmentId);
        string requestUrl = url + requestUri;

        return SendRequest(requestUrl, "", HttpMethod.Get);
    }

    public ApiResponse PutRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        string url = GetBaseUri(type, _regionId, _organizationId, _environmentId);
        string requestUrl = url + requestUri;

        return SendRequest(requestUrl, data, HttpMethod.Put);
    }

    public ApiResponse PatchRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        string url = GetBaseUri(type, _regionId, _organizationId, _environmentId);
        string requestUrl = url + requestUri;

        return SendRequest(requestUrl, data, HttpMethod.Patch);
    }

    /// <summary>
    /// Unlike GET, DELETE carries a JSON body whenever data is non-empty.
    /// </summary>
    public ApiResponse DeleteRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        string url = GetBaseUri(type, _regionId, _organizationId, _environmentId);
        string requestUrl = url + requestUri;

        return SendRequest(requestUrl, data, HttpMethod.Delete);
    }

    public ApiResponse PostRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        string url = GetBaseUri(type, _regionId, _organizationId, _environmentId);
        string requestUrl = url + requestUri;

        return SendRequest(requestUrl, data, HttpMethod.Post);
    }

    /// <summary>
    /// Value is in seconds and is read each time CreateHttpClient builds a client, so a change
    /// applies to the next request, including token requests.
    /// </summary>
    public int? Timeout { get; set; }

    private static readonly string _baseUriStats = "https://anypoint.mulesoft.com/mq/stats/api/v1/";
    private static readonly string _baseUriAdmin = "https://anypoint.mulesoft.com/mq/admin/api/v1/";
    /// <summary>
    /// {0} is filled with the region id, so for the messaging API the region is part of the host
    /// name rather than the path.
    /// </summary>
    private static readonly string _baseUriApi = "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

    private static readonly string _Eu_baseUriStats = "https://eu1.anypoint.mulesoft.com/mq/stats/api/v1/";
    private static readonly string _Eu_baseUriAdmin = "https://eu1.anypoint.mulesoft.com/mq/admin/api/v1/";
    private static readonly string _Eu_baseUriApi = "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/";

    private readonly string _authId;
    private readonly string _authSecret;
    private readonly string _organizationId;

    private readonly string _regionId;
    private readonly bool _useConnectedApps;

    private readonly bool _isEuPanel;

    private readonly string _environment;
    private readonly string _environmentId;

    private readonly string _fullUserName;

    private readonly IHttpClientFactory _httpClientFactory;

    private string _access_token;
    /// <summary>
    /// MinValue makes the first GetToken call treat the cache as expired and request a token.
    /// </summary>
    private DateTime _access_token_expires = DateTime.MinValue;

    private ApiResponse SendRequest(
        string requestUri,
        string data,
        HttpMethod method)
    {
        // OK is only a starting value; it is overwritten by the real response or by the exception
        // handlers.
        ApiResponse apiResponse = new()
        {
            StatusCode = HttpStatusCode.OK
        };

        try
        {
            using HttpClient client = CreateHttpClient();

            string authorizationHeader;
            if (GetToken(out var accessToken))
            {
                // Use bearer
                authorizationHeader = $"Bearer {accessToken}";
            }
            else
            {
                // Use basic authentication
                string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_fullUserName}:{_authSecret}"));
                authorizationHeader = $"Basic {base64}";
            }

            using var request = CreateRequest(method, requestUri, data, authorizationHeader);

            // Send is synchronous and does not throw for error status codes, so a 401 or 404
            // arrives here with its body rather than in a catch block.
            using var response = client.Send(request);

            apiResponse.StatusCode = response.StatusCode;
            apiResponse.Body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
        catch (HttpRequestException hre)
        {
            apiResponse.Exception = hre;

            // The status is copied only when the exception carries one, as connection-level
            // failures have none.
            if (hre.StatusCode is not null)
            {
                apiResponse.StatusCode = (HttpStatusCode)hre.StatusCode;
            }
        }
        catch (TaskCanceledException tce)
        {
            apiResponse.Exception = tce;
            apiResponse.StatusCode = HttpStatusCode.RequestTimeout;
        }
        catch (Exception ex)
        {
            apiResponse.Exception = ex;
            apiResponse.StatusCode = HttpStatusCode.InternalServerError;
        }

        return apiResponse;
    }

    /// <summary>
    /// Admin and Stats put the region in the path; every other type falls to the default branch,
    /// which puts the region in the host. All branches take it from _regionId.
    /// </summary>
    private string GetBaseUri(AnypointMqAPIType type, string region, string organizationId, string environmentId)
    {
        // URL-Format: https://mq-{region}.anypoint.mulesoft.com/api/v1/organizations/{Organization ID}/environments/{Environment ID}/
        // Stats API URL: https://anypoint.mulesoft.com/mq/stats/api/v1/organizations/{Organization ID}/environments/{Environment ID}/regions/{region}/destinations
        // Admin API URL: https://anypoint.mulesoft.com/mq/admin/api/v1/organizations/{Organization ID}/environments/{Environment ID}/regions/{region}/

        string url = type switch
        {
            AnypointMqAPIType.Admin => _isEuPanel
                ? $"{_Eu_baseUriAdmin}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/"
                : $"{_baseUriAdmin}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/",

            AnypointMqAPIType.Stats => _isEuPanel
                ? $"{_Eu_baseUriStats}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/"
                : $"{_baseUriStats}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/",

            _ => _isEuPanel
                ? $"{string.Format(_Eu_baseUriApi, _regionId)}organizations/{organizationId}/environments/{environmentId}/"
                : $"{string.Format(_baseUriApi, _regionId)}organizations/{organizationId}/environments/{environmentId}/",
        };

        return url;
    }

    /// <summary>
    /// Returns the token endpoint and JSON body: client-credentials fields for connected apps,
    /// otherwise username/password for the login endpoint, each on the EU host when _isEuPanel is
    /// set.
    /// </summary>
    private (string url, string body) GetAuthDetails()
    {
        string requestBody;
        string url;

        if (_useConnectedApps)
        {
            requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                client_id = _authId,
                client_secret = _authSecret,
                grant_type = "client_credentials"
            });

            url = _isEuPanel
                ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token"
                : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
        }
        else
        {
            requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                username = _authId,
                password = _authSecret
            });

            url = _isEuPanel
                ? "https://eu1.anypoint.mulesoft.com/accounts/login"
                : "https://anypoint.mulesoft.com/accounts/login";
        }

        return (url, requestBody);
    }

    /// <summary>
    /// Returns the cached token until its expiry; otherwise posts the auth request and caches the
    /// token. It returns false when the response is missing or blank, or when anything throws,
    /// which makes SendRequest fall back to Basic.
    /// </summary>
    private bool GetToken(out string access_token)
    {
        var utc = DateTime.UtcNow;

        // Reset token if expired
        if (utc >= _access_token_expires)
        {
            _access_token = null;
        }

        if (_access_token is not null)
        {
            access_token = _access_token;
            return true;
        }

        // The auth request is built with no Authorization header; credentials travel only in the
        // body.
        var (url, requestBody) = GetAuthDetails();

        try
        {
            using HttpClient client = CreateHttpClient();
            using var request = CreateRequest(HttpMethod.Post, url, requestBody);

            using var response = client.Send(request);
            var responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            // An error response whose JSON lacks the token field deserializes to a blank
            // AccessToken and is treated as failure below.
            var accessTokenResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<AccessTokenResponse>(responseBody);

            if (accessTokenResponse is not null &&
                !string.IsNullOrWhiteSpace(accessTokenResponse.AccessToken))
            {
                _access_token = accessTokenResponse.AccessToken;
                access_token = _access_token;

                // Set token expiration to 23 hours from now
                _access_token_expires = utc.AddHours(23);

                return true;
            }
        }
        catch (Exception)
        {
        }

        access_token = null;
        return false;
    }

    /// <summary>
    /// A fresh client is taken from the factory for each request, so the Timeout set here never
    /// leaks between calls.
    /// </summary>
    private HttpClient CreateHttpClient()
    {
        var httpClient = this._httpClientFactory.CreateClient();

        httpClient.Timeout = this.Timeout.HasValue
            ? TimeSpan.FromSeconds(this.Timeout.Value)
            : TimeSpan.FromSeconds(100);

        return httpClient;
    }

    private static HttpRequestMessage CreateRequest(HttpMethod method, string requestUri, string content = null, string authorizationHeader = null)
    {
        var request = new HttpRequestMessage(method, requestUri);

        // Empty strings from GetRequest are skipped, so no Content-Type or body is sent.
        if (!string.IsNullOrEmpty(content))
        {
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");
        }

        if (!string.IsNullOrEmpty(authorizationHeader))
        {
            // Adding without validation stops the header parser from rejecting or reformatting the
            // Basic/Bearer value.
            request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
        }

        return request;
    }
}
