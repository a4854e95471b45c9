/*
 * Sends synchronous HTTP calls to a hybrid API base and to a monitoring query base, and returns
 * each outcome as an ApiResponse instead of throwing. Every public call goes through SendRequest.
 * SendRequest builds a fresh client from the stored timeout and proxy settings and asks GetToken
 * for a bearer token, falling back to Basic credentials when GetToken returns false. It then adds
 * environment, organization and XSRF headers. GetToken keeps the token, its expiry and any XSRF
 * cookie in fields that later requests reuse, and logs in with a body and endpoint chosen by
 * GetAuthDetails.
 */
using Gallerel.Agent.MessageQueue.CloudHub.Http;
using Gallerel.Agent.MessageQueue.CloudHub.Model;
using Gallerel.Agent.MessageQueue.CloudHub.Shared;
using Newtonsoft.Json;
using log4net;
using System.Net;

namespace Gallerel.Agent.MessageQueue.CloudHub.Managers
{
    public class HybridConnectionManager
    {
        private static readonly ILog _log = LogManager.GetLogger("HybridConnectionManager - Lib");

        /// <summary>
        /// _authId and _authSecret are either a username and password or a client id and secret,
        /// depending on _useConnectedApps.
        /// </summary>
        private readonly string _authId, _authSecret, _environment;
        private readonly bool _isEUPanel;
        private readonly string _environmentId;
        private readonly string _fullUserName;
        private readonly string _organizationId;

        private readonly string _defaultHybridBaseUri = "https://anypoint.mulesoft.com/hybrid/api/v1/";
        private readonly string _defaultEuPanelHybridBaseUri = "https://eu1.anypoint.mulesoft.com/hybrid/api/v1/";
        /// <summary>
        /// Public and writable, so the hybrid base used by GetRequest, PostRequest and PatchRequest
        /// can be changed after construction.
        /// </summary>
        public string _baseUri;

        /// <summary>
        /// The constructor overwrites this field with a region-specific base plus an organization
        /// and environment path, so its initial value is only the non-EU starting point.
        /// </summary>
        public string _baseMonitoringUri = "https://anypoint.mulesoft.com/monitoring/query/api/v1/";
        public string _baseEUMonitoringUri = "https://eu1.anypoint.mulesoft.com/monitoring/query/api/v1/";        
        private bool _useConnectedApps = false;
        private bool _useProxy = false;
        private readonly string? _proxyUri;
        private readonly int? _proxyPort;
        private readonly ICredentials? _proxyCredential;
        /// <summary>
        /// Token state shared by GetToken and SendRequest. The MinValue expiry forces a login on
        /// the first request.
        /// </summary>
        private string _access_token = null;
        private DateTime _access_token_expires = DateTime.MinValue;
        private string _xsrf_token;
        /// <summary>
        /// Read on every request, so a change applies to the next call. Null leaves the factory's
        /// 100-second default.
        /// </summary>
        public int? Timeout { get; set; }

        public HybridConnectionManager(string authId, string authSecret, string organizationId, string environmentId, string baseUri = default(string), string environment = default(string), bool isEuPanel = false, bool useProxy = false, string? proxyUri = null, int? proxyPort = null, ICredentials? proxyCredential = null, bool useConnectedAppsAuth = false)
        {
            Timeout = null;
            _authId = authId;
            _authSecret = authSecret;
            _organizationId = organizationId;
            _environmentId = environmentId;

            // Only null selects a regional default; an empty string passed in is kept as the base.
            _baseUri = baseUri ?? (isEuPanel ? this._defaultEuPanelHybridBaseUri : this._defaultHybridBaseUri);
            _environment = environment;
            _isEUPanel = isEuPanel;
            _useConnectedApps = useConnectedAppsAuth;

            _proxyUri = proxyUri;
            _proxyPort = proxyPort;
            _proxyCredential = proxyCredential;
            _useProxy = useProxy;

            _fullUserName = _authId;
            // Only non-EU logins with a non-empty environment get the suffix. For example, user
            // "u" and environment "dev" give "u@dev".
            if (!string.IsNullOrEmpty(_environment) && !_isEUPanel)
            {
                _fullUserName = _authId + "@" + _environment;
            }

            _baseMonitoringUri = isEuPanel ? _baseEUMonitoringUri : _baseMonitoringUri;
            // For example, organization "o1" and environment "e1" give the base followed by
            // "organizations/o1/environments/e1/".
            _baseMonitoringUri = $"{_baseMonitoringUri}organizations/{_organizationId}/environments/{_environmentId}/";
        }

        public ApiResponse GetRequest(string requestUri)
        {
            // The relative path is appended as is to a base ending in '/', so it should not start
            // with a slash.
            return SendRequest(_baseUri + requestUri, null, HttpMethod.Get);
        }
        public ApiResponse PostRequest(string requestUri, string data)
        {
            return SendRequest(_baseUri + requestUri, data, HttpMethod.Post);
        }
        public ApiResponse PatchRequest(string requestUri, string data)
        {
            return SendRequest(_baseUri + requestUri, data, HttpMethod.Patch);
        }
        
        private ApiResponse SendRequest(string requestUri, string data, HttpMethod method)
        {
            // Starts as OK and is overwritten by the real status on success or by a catch block.
            var response = new ApiResponse()
            {
                StatusCode = HttpStatusCode.OK
            };

            try
            {
                // A new client and handler are created and disposed for each request.
                using var client = HttpClientFactory.CreateClient(Timeout, _useProxy, _proxyUri, _proxyPort, _proxyCredential);
                string authorizationHeader;

                // New Auth with username/password approach via jwt
                if (GetToken(out string authToken))
                {
                    authorizationHeader = $"bearer {authToken}";
                }
                else
                {
                    // Old Auth with username/password approach via basic auth
                    var basicAuthHeader = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_fullUserName + ":" + _authSecret));

                    authorizationHeader = $"Basic {basicAuthHeader}";
                }

                // An empty XSRF value is skipped by CreateRequest, so that header is only sent
                // once a login response has set the cookie.
                var customHeaders = new Dictionary<string, string>
                {
                    { "X-ANYPNT-ENV-ID", _environmentId },
                    { "X-ANYPNT-ORG-ID", _organizationId },
                    { "XSRF-TOKEN", _xsrf_token ?? string.Empty }
                };

                using var webRequest = HttpClientFactory.CreateRequest(method, requestUri, data, authorizationHeader, customHeaders);
                // Non-success status codes do not throw here; they are returned with their body.
                using var webResponse = client.Send(webRequest);

                response.StatusCode = webResponse.StatusCode;
                response.Body = webResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (HttpRequestException httpEx)
            {
                response.Exception = httpEx;
                // A connection failure can raise HttpRequestException with no status. StatusCode
                // then stays OK, and callers must check Exception as well.
                if (httpEx.StatusCode.HasValue)
                {
                    response.StatusCode = httpEx.StatusCode.Value;
                }
            }
            catch (TaskCanceledException timeoutEx)
            {
                // HttpClient reports its Timeout as a TaskCanceledException, which is mapped to
                // 408.
                response.Exception = timeoutEx;
                response.StatusCode = HttpStatusCode.RequestTimeout;
            }
            catch (Exception ex)
            {
                response.Exception = ex;
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            return response;
        }
        /// <summary>
        /// Returns true with a cached or fresh token; on failure returns false for password login
        /// so the caller falls back to Basic auth. For connected apps a failed request is rethrown,
        /// and a response without a token gives true with a null token.
        /// </summary>
        internal bool GetToken(out string access_token)
        {
            // Expiry times are set and compared in local time.
            var now = DateTime.Now;

            if (now >= _access_token_expires)
            {
                _access_token = null;
            }
            // and does the access token exist?
            if (_access_token != null)
            {
                access_token = _access_token;
                return true;
            }

            GetAuthDetails(out var requestUri, out var data);

            try
            {
                using var client = HttpClientFactory.CreateClient(Timeout, _useProxy, _proxyUri, _proxyPort, _proxyCredential);
                // The login request carries only the JSON body, with no authorization or custom
                // headers.
                using var webRequest = HttpClientFactory.CreateRequest(HttpMethod.Post, requestUri, data);
                using var webResponse = client.Send(webRequest);
                
                var responseString = webResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                // Get all cookies. Find XSRF-TOKEN, split it on ';', find XSRF-TOKEN=
                var cookies = webResponse.Headers.TryGetValues("Set-Cookie", out var cookieValues) ? cookieValues : null;
                if (cookies != null)
                {
                    foreach (var cookie in cookies)
                    {
                        if (cookie.Contains("XSRF"))
                        {
                            // For example, "XSRF-TOKEN=abc; Path=/" splits into parts, and the
                            // first part yields "abc". The break leaves only the inner loop, so a
                            // later cookie containing "XSRF" overwrites the value.
                            var cookieParts = cookie.Split(';');
                            foreach (var part in cookieParts)
                            {
                                if (part.Contains("XSRF") && part.Contains('='))
                                {
                                    var kv = part.Split('=');
                                    if (kv.Length >= 2)
                                    {
                                        _xsrf_token = kv[1];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The XSRF cookie is stored before the body is checked, so it is kept even when no
                // token is returned.
                var accessTokenResponse = JsonConvert.DeserializeObject<AccessTokenResponse>(responseString);

                if (accessTokenResponse != null && string.IsNullOrWhiteSpace(accessTokenResponse.AccessToken) == false)
                {
                    _access_token = accessTokenResponse.AccessToken;
                    access_token = _access_token;
                    // The expiry is computed after the token is cached. A cached token is reused
                    // until the check at the start of this method clears it.
                    _access_token_expires = SetTokenExpirationTime(accessTokenResponse);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Login failures are traced and logged. In connected-apps mode they are rethrown,
                // so the caller sees the cause; otherwise they fall through to the return value
                // below.
                System.Diagnostics.Trace.WriteLine(ex.Message);
                _log.Error("Failed to obtain access token.", ex);

                if (_useConnectedApps)
                {
                    // A bare throw keeps the original exception and stack for SendRequest's catch
                    // blocks.
                    throw;
                }
            }

            access_token = null;
            // With password login this returns false, which selects Basic auth. With connected
            // apps it returns true with a null token.
            return _useConnectedApps;
        }       

        private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
        {
            double expiresInSeconds;

            if (!_useConnectedApps)
            {
                // Password-login tokens get a fixed 23-hour lifetime, and any ExpiresIn is
                // ignored.
                return DateTime.Now.AddHours(23);
            }

            // If expires_in is not present or invalid, fallback to 50 minutes (3000 seconds)
            expiresInSeconds = (accessTokenResponse.ExpiresIn ?? 3300L) - 300L;
            
            return DateTime.Now.AddSeconds(expiresInSeconds);
        }


        private void GetAuthDetails(out string requestUri, out string data)
        {
            // Connected apps use an OAuth2 client-credentials body. The region flag picks the EU
            // or default token endpoint.
            if (_useConnectedApps)
            {
                data = JsonConvert.SerializeObject(new
                {
                    client_id = _authId,
                    client_secret = _authSecret,
                    grant_type = "client_credentials"
                });

                requestUri = _isEUPanel
                    ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token"
                    : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
            }
            else
            {
                // Password login sends the bare _authId, not _fullUserName, to the regional login
                // endpoint.
                data = JsonConvert.SerializeObject(new
                {
                    username = _authId,
                    password = _authSecret
                });

                requestUri = _isEUPanel
                    ? "https://eu1.anypoint.mulesoft.com/accounts/login"
                    : "https://anypoint.mulesoft.com/accounts/login";
            }
        }

        public ApiResponse PostMonitoringRequest(string requestUri, string data)
        {
            // Monitoring paths are relative to the base already scoped to the organization and
            // environment, and they use the same auth and headers as hybrid calls.
            var monitoringUri = _baseMonitoringUri + requestUri;
            return SendRequest(monitoringUri, data, HttpMethod.Post);
        }

        public ApiResponse GetMonitoringRequest(string requestUri)
        {
            var monitoringUri = _baseMonitoringUri + requestUri;
            return SendRequest(monitoringUri, null, HttpMethod.Get);
        }
    }
}
