/*
 * Wraps HTTP calls to the MQ service's admin, stats and messaging APIs for one organization,
 * environment and region, all fixed at construction. Each public verb method builds a full URI
 * from GetBaseUri plus a caller-supplied relative path and passes it to SendRequest, which opens a
 * fresh web client for every call. SendRequest first asks GetToken for a bearer token. GetToken
 * caches that token in the instance's two token fields and renews it by posting the credentials
 * built by GetAuthDetails; when it fails, SendRequest falls back to Basic authentication. HTTP
 * errors are not thrown but returned inside the ApiResponse, together with the server's status
 * code and body.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.CloudHub.Model;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Managers;

public class AnypointMqConnectionManager
{
    /// <summary>
    /// Base addresses per API type. The EU set is used when the EU flag is set, and the messaging
    /// API templates carry a {0} slot that GetBaseUri fills with the region id.
    /// </summary>
    private static readonly string _baseUriStats = @"https://anypoint.mulesoft.com/mq/stats/api/v1/";
    private static readonly string _baseUriAdmin = @"https://anypoint.mulesoft.com/mq/admin/api/v1/";
    private static readonly string _baseUriApi = @"https://mq-{0}.anypoint.mulesoft.com/api/v1/";

    private static readonly string _Eu_baseUriStats = @"https://eu1.anypoint.mulesoft.com/mq/stats/api/v1/";
    private static readonly string _Eu_baseUriAdmin = @"https://eu1.anypoint.mulesoft.com/mq/admin/api/v1/";
    private static readonly string _Eu_baseUriApi = @"https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/";

    /// <summary>
    /// Holds a user name and password, or, when _useConnectedApps is set, a client id and secret.
    /// </summary>
    private readonly string _authId;
    private readonly string _authSecret;
    private readonly string _organizationId;
    private readonly string _regionId;
    private readonly bool _useConnectedApps;
    private readonly bool _isEuPanel;

    private readonly string _environment;
    private readonly string _environmentId;

    /// <summary>
    /// Read only by the Basic authentication fallback in SendRequest.
    /// </summary>
    private readonly string _fullUserName;


    /// <summary>
    /// Token cache shared by every request on this instance; the MinValue expiry makes the first
    /// GetToken call always fetch a token.
    /// </summary>
    private string _access_token = null;
    private DateTime _access_token_expires = DateTime.MinValue;


    public AnypointMqConnectionManager(string authId, string authSecret, string organizationId, string environment, string environmentId, string regionId, bool useConnectedApps = false, bool isEuPanel = false)
    {
        this.Timeout = null;

        this._authId = authId;
        this._authSecret = authSecret;

        this._environment = environment;
        this._organizationId = organizationId;
        this._environmentId = environmentId;
        this._regionId = regionId;

        this._useConnectedApps = useConnectedApps;

        this._isEuPanel = isEuPanel;


        // For example, authId "svc" with environment "Dev" gives "svc@Dev", while a null
        // environment leaves just the id.
        _fullUserName = _authId;

        if (_environment != null)
        {
            _fullUserName += "@" + _environment;
        }
    }

    /// <summary>
    /// Nullable. Default: Null. Number of seconds before timeout. Instead of Using _webClient.Timeout by it self.
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// requestUri is appended directly to a base that always ends in '/', so it should be relative
    /// and have no leading slash.
    /// </summary>
    public ApiResponse GetRequest(string requestUri, AnypointMqAPIType type)
    {
        var uri = $"{GetBaseUri(type, _regionId, _organizationId, _environmentId)}{requestUri}";

        return SendRequest(uri, null, "GET");
    }

    public ApiResponse PutRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        var uri = $"{GetBaseUri(type, _regionId, _organizationId, _environmentId)}{requestUri}";
        return SendRequest(uri, data, "PUT");
    }

    public ApiResponse PatchRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        var uri = $"{GetBaseUri(type, _regionId, _organizationId, _environmentId)}{requestUri}";
        return SendRequest(uri, data, "PATCH");
    }

    /// <summary>
    /// A body is sent with DELETE too; null data becomes an empty body in SendRequest.
    /// </summary>
    public ApiResponse DeleteRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        var uri = $"{GetBaseUri(type, _regionId, _organizationId, _environmentId)}{requestUri}";

        return SendRequest(uri, data, "DELETE");
    }

    public ApiResponse PostRequest(string requestUri, string data, AnypointMqAPIType type)
    {
        var uri = $"{GetBaseUri(type, _regionId, _organizationId, _environmentId)}{requestUri}";
        return SendRequest(uri, data, "POST");
    }

    private ApiResponse SendRequest(string requestUri, string data, string method)
    {
        // Starts as OK so that a successful call needs no status update; only the WebException
        // handler replaces it.
        ApiResponse apiResponse = new ApiResponse()
        {
            StatusCode = System.Net.HttpStatusCode.OK,
        };

        try
        {
            using (var webClient = new WebClientExtension())
            {
                if (this.Timeout.HasValue)
                {
                    // Timeout is held in seconds and scaled here, so 30 becomes 30000; with no
                    // value set, the client keeps its own default.
                    webClient.Timeout = this.Timeout.Value * 1000;
                }

                webClient.Encoding = System.Text.Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";

                // A token request is made on every call while no valid token is cached, so a
                // failing token endpoint is tried again before each request.
                if (GetToken(out string token))
                {
                    webClient.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                }
                else
                {
                    // The Basic credentials are the full user name and the secret joined by ':',
                    // taken as ASCII bytes and Base64 encoded.
                    var basicAuthentication = Convert.ToBase64String(Encoding.ASCII.GetBytes(_fullUserName + ":" + _authSecret));
                    webClient.Headers[HttpRequestHeader.Authorization] = "Basic " + basicAuthentication;
                }

                // The comparison is case-sensitive, so "get" or "Post" end in the exception below.
                if (string.Compare(method, "GET") == 0)
                {
                    apiResponse.Body = webClient.DownloadString(new Uri(requestUri));
                }

                else if (string.Compare(method, "POST") == 0 || string.Compare(method, "PUT") == 0 || string.Compare(method, "DELETE") == 0 || string.Compare(method, "PATCH") == 0)
                {
                    // UploadString receives an empty string rather than null.
                    if (data == null)
                        data = "";

                    apiResponse.Body = webClient.UploadString(new Uri(requestUri), method, data);
                }

                else
                {
                    // This is not a WebException, so it escapes the catch below and reaches the
                    // caller.
                    throw new Exception($"Method '{method}' is not implemented!");
                }
            }
        }

        catch (WebException e)
        {
            // Failures without a server reply, such as a timeout, leave Response null, so
            // StatusCode stays OK and only Exception marks the failure; callers must check both.
            using var httpWebResponse = (HttpWebResponse)e.Response;

            apiResponse.Exception = e;

            // A body is read only when the server declares a positive length, so a reply of
            // unknown length (-1) leaves Body null.
            if (httpWebResponse != null && httpWebResponse.ContentLength > 0)
            {
                // Read errors are ignored so that the status code below is still recorded.
                try
                {
                    var encoding = System.Text.Encoding.GetEncoding("UTF-8");
                    var reader = new StreamReader(httpWebResponse.GetResponseStream(), encoding);
                    apiResponse.Body = reader.ReadToEnd();
                    reader.Close();
                }

                catch (Exception)
                {
                }

            }

            if (httpWebResponse != null)
                apiResponse.StatusCode = httpWebResponse.StatusCode;
        }

        return apiResponse;
    }

    private string GetBaseUri(AnypointMqAPIType type, string region, string organizationId, string environmentId)
    {
        // Admin and Stats keep the region as a path segment after the environment. Any other type
        // puts the region into the host name and ends at the environment; for example, region "r1"
        // fills the slot to give a host beginning "mq-r1.".
        var baseUri = type switch
        {
            AnypointMqAPIType.Admin => _isEuPanel ? $@"{_Eu_baseUriAdmin}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/" : $@"{_baseUriAdmin}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/",
            AnypointMqAPIType.Stats => _isEuPanel ? $@"{_Eu_baseUriStats}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/" : $@"{_baseUriStats}organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/",
            _ => _isEuPanel ? $@"{string.Format(_Eu_baseUriApi, _regionId)}organizations/{organizationId}/environments/{environmentId}/" : $@"{string.Format(_baseUriApi, _regionId)}organizations/{organizationId}/environments/{environmentId}/"
        };

        return baseUri;
    }

    /// <summary>
    /// With connected apps, an OAuth2 client_credentials body carrying the client id and secret
    /// goes to the token endpoint; otherwise a username and password body goes to the login
    /// endpoint. The EU flag picks the host in both cases.
    /// </summary>
    private (string uri, string data) GetAuthDetails()
    {
        string uri, data;

        if (_useConnectedApps)
        {
            data = JsonConvert.SerializeObject(new
            {
                client_id = _authId,
                client_secret = _authSecret,
                grant_type = "client_credentials"
            });

            uri = _isEuPanel ? @"https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token" : @"https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
        }

        else
        {
            data = JsonConvert.SerializeObject(new
            {
                username = _authId,
                password = _authSecret
            });

            uri = _isEuPanel ? @"https://eu1.anypoint.mulesoft.com/accounts/login" : @"https://anypoint.mulesoft.com/accounts/login";
        }

        return (uri, data);
    }

    private bool GetToken(out string access_token)
    {
        // Taken before the request, so the 23-hour lifetime is counted from the start of the token
        // call.
        var now = DateTime.UtcNow;

        // An expired token is dropped so that the code below fetches a new one.
        if (now >= _access_token_expires)
        {
            _access_token = null;
        }

        if (_access_token != null)
        {
            access_token = _access_token;
            return true;
        }

        var (uri, data) = GetAuthDetails();

        try
        {
            using (var webClient = new WebClientExtension())
            {
                webClient.Encoding = System.Text.Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";

                var json = webClient.UploadString(new Uri(uri), "POST", data);

                var response = JsonConvert.DeserializeObject<AccessTokenResponse>(json);

                // A null response or a blank token counts as failure and falls through to return
                // false.
                if (response != null && !string.IsNullOrWhiteSpace(response.AccessToken))
                {
                    _access_token = response.AccessToken;
                    access_token = _access_token;

                    // Add Expiration time
                    _access_token_expires = now.AddHours(23);

                    return true;
                }
            }
        }

        catch (Exception)
        {
        }

        // Reached on any failure, including exceptions swallowed above; the cache stays empty, so
        // the next request tries again.
        access_token = null;

        return false;
    }
}
