using System.Net;
using System.Net.Http.Headers;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.CloudHub.Model;
using Gallerel.Agent.MessageQueue.CloudHub.Shared;

using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Managers;

/// <summary>
/// Manages connections to the CloudHub API including authentication and message sending.
/// </summary>
public class CloudHubConnectionManager
{
    /// <summary>
    /// Assigned from the client ID; it is the login user name, or client_id in connected-apps mode.
    /// </summary>
    private readonly string _authId;
    private readonly string _authSecret;
    private readonly string _environment;
    private readonly string _environmentId;
    private readonly ILogger<CloudHubConnectionManager> _logger;
    private readonly string _fullUserName;
    private readonly string _organizationId;
    private readonly bool _isEUPanel;
    private readonly string _proxyUri;
    private readonly int? _proxyPort;
    private bool _useConnectedApps;
    private bool _useProxy;
    public string _baseUri;
    private string _access_token;
    /// <summary>
    /// MinValue makes the first GetToken call always fetch a token.
    /// </summary>
    private DateTime _access_token_expires = DateTime.MinValue;

    private readonly string _defaultCloudHubBaseUri = "https://anypoint.mulesoft.com/cloudhub/api/v2/";
    private readonly string _defaultEUPanelCloudHubBaseUri = "https://eu1.anypoint.mulesoft.com/cloudhub/api/v2/";

    private readonly ICredentials _proxyCredential;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Timeout on HTTP client (in seconds)?
    /// </summary>
    /// <value>
    /// Default is 100 seconds.
    /// </value>
    public int? Timeout { get; set; } = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="CloudHubConnectionManager"/> class.
    /// </summary>
    /// <param name="authId">The authentication client ID.</param>
    /// <param name="authSecret">The authentication client secret.</param>
    /// <param name="organizationId">The CloudHub organization ID.</param>
    /// <param name="environmentId">The CloudHub environment ID.</param>
    /// <param name="logger">The logger instance.</param>
    /// <param name="baseUri">The optional base URI for the CloudHub API.</param>
    /// <param name="environment">The CloudHub environment name.</param>
    /// <param name="isEuPanel">Whether to use the EU panel endpoint.</param>
    /// <param name="useProxy">Whether to use an HTTP proxy.</param>
    /// <param name="proxyUri">The proxy URI address.</param>
    /// <param name="proxyPort">The proxy port number.</param>
    /// <param name="proxyCredential">The proxy credentials.</param>
    /// <param name="useConnectedApps">Whether to use connected apps for authentication.</param>
    /// <param name="timeProvider">Optional time provider. Defaults to System.TimeProvider.System.</param>
    public CloudHubConnectionManager(
        string authId,
        string authSecret,
        string organizationId,
        string environmentId,
        ILogger<CloudHubConnectionManager> logger,
        string baseUri = null,
        string environment = null,
        bool isEuPanel = false,
        bool useProxy = false,
        string proxyUri = null,
        int? proxyPort = null,
        ICredentials proxyCredential = null,
        bool useConnectedApps = false,
        TimeProvider timeProvider = null)
    {
        // Expiry checks read this clock, so a substitute provider can drive token renewal.
        _timeProvider = timeProvider ?? TimeProvider.System;
        _authId = authId;
        _authSecret = authSecret;
        _organizationId = organizationId;
        _environmentId = environmentId;
        _logger = logger;
        // Null selects a default host; an empty string is caught by the check below.
        _baseUri = baseUri != null ? baseUri : (isEuPanel ? _defaultEUPanelCloudHubBaseUri : _defaultCloudHubBaseUri);
        _environment = environment;
        _isEUPanel = isEuPanel;

        _useProxy = useProxy;
        _proxyUri = proxyUri;
        _proxyPort = proxyPort;
        _useConnectedApps = useConnectedApps;
        _proxyCredential = proxyCredential;

        _logger.LogDebug($"proxyUri: {proxyUri}, proxyPort: {proxyPort}");

        if (string.IsNullOrEmpty(_baseUri))
        {
            _baseUri = isEuPanel ? _defaultEUPanelCloudHubBaseUri : _defaultCloudHubBaseUri;
        }

        // Only used for the Basic fallback header. For example, authId "ops" with environment
        // "Prod" gives "ops@Prod". The EU panel never gets the suffix.
        _fullUserName = _authId;

        if (!string.IsNullOrEmpty(_environment) && !_isEUPanel)
        {
            _fullUserName = _authId + "@" + _environment;
        }
    }

    /// <summary>
    /// Sends the get request.
    /// </summary>
    /// <param name="requestUri">The request URI.</param>
    /// <returns>
    /// The API response.
    /// </returns>
    public ApiResponse GetRequest(string requestUri)
    {
        // The base URI is prefixed by plain concatenation. The default bases end with "/", so pass
        // a relative path without a leading slash.
        return SendRequest(_baseUri + requestUri, null, HttpMethod.Get);
    }

    /// <summary>
    /// Sends the post request.
    /// </summary>
    /// <param name="requestUri">The request URI.</param>
    /// <param name="data">The data.</param>
    /// <returns>
    /// The API response.
    /// </returns>
    public ApiResponse PostRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Post);
    }

    /// <summary>
    /// Puts the request.
    /// </summary>
    /// <param name="requestUri">The request URI.</param>
    /// <param name="data">The data.</param>
    /// <returns>
    /// The API response.
    /// </returns>
    public ApiResponse PUTRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Put);
    }

    /// <summary>
    /// Sends the request.
    /// </summary>
    /// <param name="requestUri">The request URI.</param>
    /// <param name="data">The data.</param>
    /// <param name="method">The method.</param>
    /// <returns>
    /// The API response.
    /// </returns>
    private ApiResponse SendRequest(string requestUri, string data, HttpMethod method)
    {
        ApiResponse retVal = new ApiResponse();
        // Overwritten by the response status, or by the exception handlers below.
        retVal.StatusCode = HttpStatusCode.OK;

        try
        {
            // A new client and handler are built per request, so proxy and Timeout changes apply
            // from the next call.
            using var client = CreateHttpClient(_useProxy, _proxyUri, _proxyPort, _proxyCredential);
            string authorizationheader;

            // True means a bearer token is sent. False occurs only in login mode when no token was
            // obtained, and then Basic auth with the full user name is used.
            if (GetToken(out var access_token))
            {
                authorizationheader = "Bearer " + access_token;
            }
            else
            {
                string authorization = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_fullUserName + ":" + _authSecret));

                authorizationheader = "Basic " + authorization;
            }

            Dictionary<string, string> customHeaders = new Dictionary<string, string>
            {
                { "X-ANYPNT-ENV-ID", _environmentId },
                { "X-ANYPNT-ORG-ID", _organizationId }
            };

            using var httpRequestMessage = CreateRequest(method, requestUri, data, authorizationheader, customHeaders);

            // Send does not throw on non-success statuses. They are returned as-is in StatusCode,
            // with the body.
            using var response = client.Send(httpRequestMessage);

            retVal.StatusCode = response.StatusCode;
            retVal.Body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
        catch (HttpRequestException httpex)
        {
            retVal.Exception = httpex;

            // A failure with no status, such as a connection error, leaves StatusCode at OK.
            // Callers must check Exception.
            if (httpex.StatusCode != null)
            {
                retVal.StatusCode = (HttpStatusCode)httpex.StatusCode.Value;
            }
        }
        catch (TaskCanceledException timeOutex)
        {
            retVal.Exception = timeOutex;
            retVal.StatusCode = HttpStatusCode.RequestTimeout;
        }
        catch (Exception ex)
        {
            retVal.Exception = ex;
            retVal.StatusCode = HttpStatusCode.InternalServerError;
        }

        return retVal;
    }

    /// <summary>
    /// Gets the token.
    /// </summary>
    /// <param name="access_token">The access_token.</param>
    /// <returns>
    /// Returns true if a bearer token is to be used, false otherwise.
    /// </returns>
    private bool GetToken(out string access_token)
    {
        access_token = null;

        // Compared against local time, matching how SetTokenExpirationTime stamps the expiry.
        if (_timeProvider.GetLocalNow().LocalDateTime >= _access_token_expires)
        {
            _access_token = null;
        }

        if (this._access_token != null)
        {
            access_token = _access_token;
            return true;
        }

        string authorizationheader;
        string data;

        GetAuthDetails(out authorizationheader, out data);

        try
        {
            using var client = CreateHttpClient(_useProxy, _proxyUri, _proxyPort, _proxyCredential);
            // The URI is the token endpoint from GetAuthDetails. Credentials travel in the JSON
            // body, and no Authorization header is sent.
            using var httpRequestMessage = CreateRequest(HttpMethod.Post, requestUri: authorizationheader, content: data);
            using var response = client.Send(httpRequestMessage);

            var result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            AccessTokenResponse tokenAccessResponse = JsonConvert.DeserializeObject<AccessTokenResponse>(result);

            // A blank or missing token is not cached, so the next call tries again.
            if (tokenAccessResponse != null && !string.IsNullOrWhiteSpace(tokenAccessResponse.AccessToken))
            {
                this._access_token = tokenAccessResponse.AccessToken;
                access_token = _access_token;
                _access_token_expires = SetTokenExpirationTime(tokenAccessResponse);
                return true;
            }
        }
        catch (Exception exception)
        {
            // Failures go to Trace and the logger. In connected-apps mode they are rethrown, so the
            // caller sees the cause; otherwise they fall through to the result below.
            System.Diagnostics.Trace.WriteLine(exception.Message);
            _logger.LogError(exception, "Failed to obtain CloudHub access token.");

            if (_useConnectedApps)
            {
                throw;
            }
        }

        access_token = null;
        // Connected-apps mode has no Basic fallback: the caller then builds "Bearer " with no
        // token.
        return _useConnectedApps;
    }

    /// <summary>
    /// Creates the HTTP client.
    /// </summary>
    /// <param name="useProxy">Indicates whether to use a proxy.</param>
    /// <param name="proxyUri">The proxy URI.</param>
    /// <param name="proxyPort">The proxy port.</param>
    /// <param name="proxyCredential">The proxy credential.</param>
    /// <returns>The configured HTTP client instance.</returns>
    private HttpClient CreateHttpClient(bool useProxy = false, string proxyUri = null, int? proxyPort = null, ICredentials proxyCredential = null)
    {
        var httpClientHandler = new HttpClientHandler();

        // The proxy applies only when both the flag and a non-empty URI are given. Port 8080
        // yields "{proxyUri}:8080".
        if (useProxy && !string.IsNullOrEmpty(proxyUri))
        {
            var proxyAddress = proxyPort.HasValue ? $"{proxyUri}:{proxyPort.Value}" : proxyUri;

            httpClientHandler.Proxy = new WebProxy(proxyAddress)
            {
                Credentials = proxyCredential
            };
            httpClientHandler.UseProxy = true;
        }

        var client = new HttpClient(httpClientHandler)
        {
            Timeout = TimeSpan.FromSeconds(Timeout ?? 100)
        };

        return client;
    }

    /// <summary>
    /// Creates the HTTP request message.
    /// </summary>
    /// <param name="method">The HTTP method.</param>
    /// <param name="requestUri">The request URI.</param>
    /// <param name="content">Optional request content.</param>
    /// <param name="authorizationHeader">Optional authorization header.</param>
    /// <param name="customHeaders">Optional custom headers.</param>
    /// <returns>The configured HTTP request message.</returns>
    private static HttpRequestMessage CreateRequest(HttpMethod method, string requestUri, string content = null, string authorizationHeader = null, Dictionary<string, string> customHeaders = null)
    {
        var httpRequestMessage = new HttpRequestMessage(method, requestUri);

        // Empty content means no body and no Content-Type, as for GET.
        if (!string.IsNullOrEmpty(content))
        {
            httpRequestMessage.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
        }

        if (!string.IsNullOrEmpty(authorizationHeader))
        {
            // Added without validation, so the combined scheme-and-credential string is set as
            // given.
            httpRequestMessage.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
        }

        if (customHeaders != null)
        {
            foreach (var header in customHeaders)
            {
                // Headers with an empty value are left out entirely, so a missing environment or
                // organization ID is not sent.
                if (!string.IsNullOrEmpty(header.Key) && !string.IsNullOrEmpty(header.Value))
                {
                    httpRequestMessage.Headers.Add(header.Key, header.Value);
                }
            }
        }

        return httpRequestMessage;
    }

    /// <summary>
    /// Sets the time when the acquired accesstoken expires.
    /// Use this to be able to renew the access token when it has exipred
    /// </summary>
    /// <param name="accessTokenResponse">Access token to check.</param>
    /// <returns>
    /// DateTime Expiration Date and Time.
    /// </returns>
    private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
    {
        var now = _timeProvider.GetLocalNow().LocalDateTime;

        if (!_useConnectedApps)
        {
            // Login tokens get a fixed 23-hour lifetime; the response's ExpiresIn is ignored.
            return now.AddHours(23);
        }

        // This parses as (ExpiresIn - 300) ?? 3000, giving a five-minute margin. ExpiresIn 3600
        // gives 3300 seconds, and null gives 3000. Values of 300 or less set the expiry at or
        // before now, so the next call fetches again.
        var seconds = accessTokenResponse.ExpiresIn - 300 ?? 3000;
        return now.AddSeconds(seconds);
    }

    /// <summary>
    /// Gets the authentication details to use when acquiring an access token.
    /// </summary>
    /// <param name="requestUri">Identity server request URI.</param>
    /// <param name="data">Identity server request payload.</param>
    private void GetAuthDetails(out string requestUri, out string data)
    {
        // Connected apps use the client-credentials grant, and the other mode posts a username and
        // password. Both choose the eu1 host for the EU panel.
        if (_useConnectedApps)
        {
            data = JsonConvert.SerializeObject(new { client_id = _authId, client_secret = _authSecret, grant_type = "client_credentials" });
            requestUri = _isEUPanel ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token" : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
            return;
        }

        data = JsonConvert.SerializeObject(new { username = _authId, password = _authSecret });
        requestUri = _isEUPanel ? "https://eu1.anypoint.mulesoft.com/accounts/login" : "https://anypoint.mulesoft.com/accounts/login";
    }

    public ApiResponse PostMonitoringRequest(string requestUri)
    {
        // Unlike the other request methods, requestUri is used as given, without the base URI.
        return SendRequest(requestUri, @"{""ids"":[""4671101""]}", HttpMethod.Post);
    }
}
