using log4net;

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Diagnostics;

using Newtonsoft.Json;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.CloudHub.Extensions;
using Gallerel.Libraries.CloudHub.Model;

namespace Gallerel.Libraries.CloudHub.Managers;

/// <summary>
/// Manager for handling Cloud Hub Connection
/// </summary>
public class HybridConnectionManager
{
    private static readonly ILog _log = LogManager.GetLogger("HybridConnectionManager - Lib");

    private readonly string _authId;

    private readonly string _authSecret;

    private readonly string _environment;

    private readonly bool _isEUPanel;

    private readonly string _environmentId;

    private readonly string _fullUserName;

    private readonly string _organizationId;

    private bool _useConnectedApps;

    private bool _useProxy;

    public string _baseUri;

    private readonly string _defaultHybridBaseUri = "https://anypoint.mulesoft.com/hybrid/api/v1/";

    /// <summary>
    /// Which base url to use when calling
    /// </summary>
    public string _baseMonitoringUri = "https://anypoint.mulesoft.com/monitoring/query/api/v1/";

    private readonly string _defaultEuPanelHybridBaseUri = "https://eu1.anypoint.mulesoft.com/hybrid/api/v1/";

    /// <summary>
    /// Which base url to use when calling
    /// </summary>
    public string _baseEUMonitoringUri = "https://eu1.anypoint.mulesoft.com/monitoring/query/api/v1/";

    private readonly string _proxyUri;

    private readonly int? _proxyPort;

    private readonly ICredentials _proxyCredential;

    private string _access_token;

    /// <summary>
    /// DateTime default is MinValue, so the first call always signs in.
    /// </summary>
    private DateTime _access_token_expires = default;

    private string _xsrf_token;

    /// <summary>
    /// Main constructor for this class
    /// </summary>
    /// <param name="authId">Client ID</param>
    /// <param name="authSecret">If it is using ClientId/ClientSecret flow, this is the ClientSecret , else is the User Password</param>
    /// <param name="organizationId">The Anypoint Organization BusinessId</param>
    /// <param name="environmentId">The Id of the environment to connect to</param>
    /// <param name="baseUri">Base URI of the Hybrid API, the default one is used when empty</param>
    /// <param name="environment">The Name of the environment to connect to, typically "Cloudhub" or "ED Org Env Name not EUEnvName"</param>
    /// <param name="isEuPanel">Flag to indicate that the EU control plane should be used</param>
    /// <param name="useProxy">Flag to indicate that Proxy should be used. return in True scenario from UrlNScheduleSetting feature</param>
    /// <param name="proxyUri">Customer ProxyUri from UrlNScheduleSetting feature</param>
    /// <param name="proxyPort">Customer ProxyPort from UrlNScheduleSetting feature</param>
    /// <param name="proxyCredential">Flag to indicate that Proxy that requires authentication should be used</param>
    /// <param name="useConnectedAppsAuth">Flag to indicate that ConnectedApps Auth should be used</param>
    public HybridConnectionManager(string authId, string authSecret, string organizationId, string environmentId, string baseUri = null, string environment = null, bool isEuPanel = false, bool useProxy = false, string proxyUri = null, int? proxyPort = null, ICredentials proxyCredential = null, bool useConnectedAppsAuth = false)
    {
        Timeout = null;

        _authId = authId;
        _authSecret = authSecret;
        _organizationId = organizationId;
        _environmentId = environmentId;
        _baseUri = baseUri;
        _environment = environment;
        _isEUPanel = isEuPanel;
        _useConnectedApps = useConnectedAppsAuth;
        _proxyUri = proxyUri;
        _proxyPort = proxyPort;
        _proxyCredential = proxyCredential;
        _useProxy = useProxy;

        if (string.IsNullOrEmpty(_baseUri))
        {
            // apply default
            _baseUri = isEuPanel ? _defaultEuPanelHybridBaseUri : _defaultHybridBaseUri;
        }

        _fullUserName = _authId;

        // The "@environment" suffix is added only outside the EU control plane; there the bare id
        // is used.
        if (!string.IsNullOrEmpty(_environment) && !_isEUPanel)
        {
            _fullUserName = _authId + "@" + _environment;
        }

        // Choosing the EU root must happen before the organization and environment path is
        // appended on the next line.
        _baseMonitoringUri = isEuPanel ? _baseEUMonitoringUri : _baseMonitoringUri;
        // Example: organization "o1" and environment "e1" give
        // ".../monitoring/query/api/v1/organizations/o1/environments/e1/".
        _baseMonitoringUri = $"{_baseMonitoringUri}{"organizations/"}{_organizationId}{"/environments/"}{_environmentId}{"/"}";
    }

    /// <summary>
    /// Gets or sets a value in seconds to use as Timeout in all calls against Api.
    /// Null value results in the "Default" timeout value for using HTTPClient.
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// Sign-in host; null means the US or EU control plane by the isEuPanel flag.
    /// </summary>
    public string AccountsBaseUri { get; set; }

    /// <summary>
    /// Performs HTTP Get Request
    /// </summary>
    /// <param name="requestUri">Relative URI path to resource</param>
    /// <returns>Result from Cloud Hub API</returns>
    public ApiResponse GetRequest(string requestUri)
    {
        var finalUrl = $"{_baseUri}{requestUri}";
        var apiResponse = SendRequest(finalUrl, null, "GET");

        return apiResponse;
    }

    /// <summary>
    /// Performs HTTP Post Request
    /// </summary>
    /// <param name="requestUri">Relative URI path to resource</param>
    /// <param name="data">Data as JSON</param>
    /// <returns>Result from Cloud Hub API</returns>
    public ApiResponse PostRequest(string requestUri, string data)
    {
        var finalUrl = $"{_baseUri}{requestUri}";
        var apiResponse = SendRequest(finalUrl, data, "POST");

        return apiResponse;
    }

    /// <summary>
    /// Performs HTTP Patch Request
    /// </summary>
    /// <param name="requestUri">Relative URI path to resource</param>
    /// <param name="data">Data as JSON</param>
    /// <returns>Result from Cloud Hub API</returns>
    public ApiResponse PatchRequest(string requestUri, string data)
    {
        var finalUrl = $"{_baseUri}{requestUri}";
        var apiResponse = SendRequest(finalUrl, data, "PATCH");

        return apiResponse;
    }

    private ApiResponse SendRequest(string requestUri, string data, string method)
    {
        var result = new ApiResponse
        {
            StatusCode = HttpStatusCode.OK
        };

        try
        {
            using (var client = new WebClientExtension())
            {
                // Apply Timeout
                client.SetTimeOutIfHasValue(Timeout);

                client.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);

                client.SetEncoding(Encoding.UTF8);

                // Entries with a null or empty value are skipped, so XSRF-TOKEN is left out until
                // a sign-in response has set it.
                client.AddCustomHeadersWithDefaultJsonContentType(new System.Collections.Generic.Dictionary<string, string>
                {
                    { "X-ANYPNT-ENV-ID", _environmentId },
                    { "X-ANYPNT-ORG-ID", _organizationId },
                    { "XSRF-TOKEN", _xsrf_token }
                });

                // Check if we can use Bearer token
                if (GetToken(out string token))
                {
                    // With connected apps, GetToken can return true with a null token after a
                    // sign-in reply without a token, which sends "bearer " with no credential.
                    client.Headers[HttpRequestHeader.Authorization] = $"bearer {token}";
                }
                else
                {
                    // Encode username and password into base64 for Authorization header
                    string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(_fullUserName + ":" + _authSecret));
                    client.Headers[HttpRequestHeader.Authorization] = $"Basic {auth}";
                }

                var method_is_get = string.Compare(method, "GET") == 0;
                var method_is_post = string.Compare(method, "POST") == 0;
                var method_is_put = string.Compare(method, "PUT") == 0;
                var method_is_patch = string.Compare(method, "PATCH") == 0;

                if (method_is_get)
                {
                    result.Body = client.DownloadString(requestUri);
                }
                else if (method_is_post || method_is_put || method_is_patch)
                {
                    if (data == null)
                    {
                        data = "";  // Avoid "The remote server returned an error: (411) Length Required."
                    }

                    result.Body = client.UploadString(requestUri, method, data);
                }
                else
                {
                    throw new Exception($"Method '{method}' is not implemented!");
                }
            }
        }
        catch (WebException exception)
        {
            var response = exception.Response as HttpWebResponse;

            result.Exception = exception;

            if (response != null)
            {
                if (response.ContentLength > 0)
                {
                    try
                    {
                        Encoding outputEncoding = Encoding.GetEncoding("UTF-8");

                        using var streamReader = new StreamReader(response.GetResponseStream(), outputEncoding);
                        result.Body = streamReader.ReadToEnd();

                        streamReader.Close();
                    }
                    catch (Exception)
                    {
                        // Any exception here should not help,
                        // Could not read the answer, then just keep the original Exception and move on
                    }
                }

                result.StatusCode = response.StatusCode;

                response.Close();
            }
        }

        return result;
    }

    internal bool GetToken(out string access_token)
    {
        // Expiry uses local time here; SetTokenExpirationTime also uses local time, so the two
        // stay consistent.
        if (DateTime.Now >= _access_token_expires)
        {
            _access_token = null;
        }

        if (_access_token != null)
        {
            access_token = _access_token;

            return true;
        }

        GetAuthDetails(out string requestUri, out string data);

        try
        {
            using (var client = new WebClientExtension())
            {
                client.SetTimeOutIfHasValue(Timeout);

                client.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);

                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var jsonResponse = client.UploadString(requestUri, "POST", data);

                // Only the first Set-Cookie value may be returned, so an XSRF cookie in a later
                // header line can be missed.
                string cookie = client.ResponseHeaders.Get("Set-Cookie");
                if (!string.IsNullOrWhiteSpace(cookie))
                {
                    var cookieList = cookie.Split(';').ToList();

                    cookieList.ForEach(new System.Action<string>((string s) =>
                    {
                        // Every segment containing "XSRF" overwrites the token, so the last match
                        // wins.
                        if (s.Contains("XSRF"))
                        {
                            // Last() keeps the text after the final "=", so a value that itself
                            // contains "=" is cut short.
                            var value = s.Split('=');
                            _xsrf_token = value.Last();
                        }
                    }));
                }

                var response = JsonConvert.DeserializeObject<AccessTokenResponse>(jsonResponse);

                if (response != null &&
                        !string.IsNullOrWhiteSpace(response.AccessToken))
                {
                    _access_token = response.AccessToken;

                    access_token = _access_token;
                    _access_token_expires = SetTokenExpirationTime(response);

                    return true;
                }
            }
        }
        catch (Exception exception)
        {
            // In connected-apps mode a failed request is rethrown, so the caller sees the cause.
            Trace.WriteLine(exception.Message);
            _log.Error("Failed to obtain access token.", exception);

            if (_useConnectedApps)
            {
                throw;
            }
        }

        access_token = null;

        // For password sign-in a failure returns false, which falls back to Basic authentication;
        // for connected apps it returns true because Basic is not used.
        return _useConnectedApps;
    }

    private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
    {
        if (!_useConnectedApps)
        {
            // Password tokens are reused for a fixed 23 hours.
            return DateTime.Now.AddHours(23);
        }

        // Renews 300 seconds early: ExpiresIn 3600 gives 3300. A null ExpiresIn gives 3000.
        var tokenExpiresIn = (double)(accessTokenResponse.ExpiresIn - 300 ?? 3000);

        return DateTime.Now.AddSeconds(tokenExpiresIn);
    }

    private void GetAuthDetails(out string requestUri, out string data)
    {
        if (_useConnectedApps)
        {
            // Client-credentials grant for connected apps, sent to the OAuth token endpoint.
            data = JsonConvert.SerializeObject(new { client_id = _authId, client_secret = _authSecret, grant_type = "client_credentials" });
            requestUri = (AccountsBaseUri ?? (_isEUPanel ? "https://eu1.anypoint.mulesoft.com/" : "https://anypoint.mulesoft.com/")) + "accounts/api/v2/oauth2/token";
        }
        else
        {
            data = JsonConvert.SerializeObject(new { username = _authId, password = _authSecret });
            requestUri = (AccountsBaseUri ?? (_isEUPanel ? "https://eu1.anypoint.mulesoft.com/" : "https://anypoint.mulesoft.com/")) + "accounts/login";
        }
    }

    /// <summary>
    /// Performs HTTP Post Request
    /// </summary>
    /// <param name="requestUri">Relative URI path to resource</param>
    /// <param name="data">Data as JSON</param>
    /// <returns>Result from Cloud Hub API</returns>
    public ApiResponse PostMonitoringRequest(string requestUri, string data)
    {
        var finalUrl = _baseMonitoringUri + requestUri;

        var jsonResponse = SendRequest(finalUrl, data, "POST");

        return jsonResponse;
    }

    /// <summary>
    /// Performs HTTP Get Request
    /// </summary>
    /// <param name="requestUri">Relative URI path to resource</param>
    /// <returns>Result from Cloud Hub API</returns>
    public ApiResponse GetMonitoringRequest(string requestUri)
    {
        var finalUrl = _baseMonitoringUri + requestUri;

        var jsonResponse = SendRequest(finalUrl, null, "GET");

        return jsonResponse;
    }
}
