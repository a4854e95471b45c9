using log4net;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.CloudHub.Extensions;
using Gallerel.Libraries.CloudHub.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace Gallerel.Libraries.CloudHub.Managers
{
	/// <summary>
	/// Gallerel.CloudHubConnectionManager
	/// </summary>
	public class CloudHubConnectionManager
	{
		/// <summary>
		/// One logger shared by all instances.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger("CloudHubConnectionManager - Lib");
		private readonly string _authId;
		private readonly string _authSecret;
		private readonly string _defaultCloudHubBaseUri = "https://anypoint.mulesoft.com/cloudhub/api/v2/";
		private readonly string _defaultEUPanelCloudHubBaseUri = "https://eu1.anypoint.mulesoft.com/cloudhub/api/v2/";
		private readonly string _environment;
		private readonly string _environmentId;
		private readonly string _fullUserName;
		private readonly string _organizationId;
		private readonly bool _isEUPanel;

		private readonly string _proxyUri;
		private readonly int? _proxyPort;
		private bool _useConnectedApps;
		private bool _useProxy;

		/// <summary>
		/// The timeout.
		/// </summary>
		public int? Timeout { get; set; }

		/// <summary>
		/// The base uri.
		/// </summary>
		public string _baseUri;

		/// <summary>
		/// Sign-in host; null means the US or EU control plane by the isEuPanel flag.
		/// </summary>
		public string AccountsBaseUri { get; set; }
		private string _access_token;
		private DateTime _access_token_expires = DateTime.MinValue;
		private readonly ICredentials _proxyCredential;

		/// <summary>
		/// Initializes a new instance of the <see cref="CloudHubConnectionManager"/> class.
		/// </summary>
		/// <param name="authId">The authentication identifier.</param>
		/// <param name="authSecret">The authentication secret.</param>
		/// <param name="baseUri">The base uri.</param>
		/// <param name="environment">The environment.</param>
		/// <param name="isEuPanel">if set to <c>true</c> [is eu panel].</param>
		/// <param name="useProxy">if set to <c>true</c> [use proxy].</param>
		/// <param name="proxyUri">The proxy URI.</param>
		/// <param name="proxyPort">The proxy port.</param>
		/// <param name="proxyCredential">The proxy credential.</param>
		/// <param name="useConnectedApps">if set to <c>true</c> [use connected apps].</param>
		public CloudHubConnectionManager(string authId, string authSecret, string organizationId, string environmentId, string baseUri = null, string environment = null, bool isEuPanel = false, bool useProxy = false, string proxyUri = null, int? proxyPort = null, ICredentials proxyCredential = null, bool useConnectedApps = false)
		{
			this._authId = authId;
			this._authSecret = authSecret;
			this._organizationId = organizationId;
			this._environmentId = environmentId;
			this._baseUri = baseUri;
			this._environment = environment;
			this._isEUPanel = isEuPanel;
			this._useProxy = useProxy;
			this._proxyUri = proxyUri;
			this._proxyPort = proxyPort;
			this._useConnectedApps = useConnectedApps;
			this._proxyCredential = proxyCredential;

			// An empty or missing base URI falls back to the global or EU default by the isEuPanel
			// flag.
			if (String.IsNullOrEmpty(_baseUri))
			{
				_baseUri = isEuPanel ? _defaultEUPanelCloudHubBaseUri: _defaultCloudHubBaseUri;
			}

			_fullUserName = _authId;
			// The environment is added to the basic-auth user name only outside the EU panel.
			if (!string.IsNullOrEmpty(_environment) && _isEUPanel == false)
			{
				_fullUserName = _authId + "@" + _environment;
			}

			// This sets a process-wide protocol list, so every instance affects every other HTTP
			// client in the process.
			System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;		
		}

		/// <summary>
		/// Gets the request.
		/// </summary>
		/// <param name="requestUri">The request URI.</param>
		/// <returns></returns>
		public ApiResponse GetRequest(string requestUri)
		{
			return SendRequest(_baseUri + requestUri, null, "GET");
		}

		/// <summary>
		/// Posts the request.
		/// </summary>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public ApiResponse PostRequest(string requestUri, string data)
		{
			return SendRequest(_baseUri + requestUri, data, "POST");
		}

		/// <summary>
		/// PUTs the request.
		/// </summary>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public ApiResponse PUTRequest(string requestUri, string data)
		{
			return SendRequest(_baseUri + requestUri, data, "PUT");
		}

		/// <summary>
		/// Sends the request.
		/// </summary>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="data">The data.</param>
		/// <param name="method">The method.</param>
		/// <returns></returns>
		/// <exception cref="System.Exception">Request method '" + method + "' is not implemented!</exception>
		private ApiResponse SendRequest(string requestUri, string data, string method)
		{
			var apiResponse = new ApiResponse();
			apiResponse.StatusCode = HttpStatusCode.OK;

			try
			{
				using (WebClientExtension client = new WebClientExtension())
				{
					client.SetTimeOutIfHasValue(Timeout);
					client.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);
					client.SetEncoding(Encoding.UTF8);
					// Each request carries the environment and organization ids in the headers.
					client.AddCustomHeadersWithDefaultJsonContentType(new Dictionary<string, string> { { "X-ANYPNT-ENV-ID", _environmentId }, { "X-ANYPNT-ORG-ID", _organizationId } });

					// If no token is obtained, basic auth is used, except with connected apps,
					// where a failed request is rethrown and a reply without a token sends a null
					// token as Bearer.
					if (GetToken(out string access_token))
					{
						// Connected apps or Sign in - Oauth2 Token
						client.Headers[HttpRequestHeader.Authorization] = "Bearer " + access_token;
					}
					else
					{
						// Basic AUTH - Obsolete
						string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(_fullUserName + ":" + _authSecret));
						client.Headers[HttpRequestHeader.Authorization] = "Basic " + auth;
					}

					// Method names are compared case-sensitively, so "get" falls to the
					// unsupported-method exception.
					if (String.Compare(method, "GET") == 0)
					{
						// GET
						apiResponse.Body = client.DownloadString(new Uri(requestUri));
						return apiResponse;
					}

					if (String.Compare(method, "POST") == 0 || String.Compare(method, "PUT") == 0)
					{
						// POST/PUT
						if (data == null) data = "";

						apiResponse.Body = client.UploadString(new Uri(requestUri), method, data);
						return apiResponse;
					}

					throw new System.Exception("Request method '" + method + "' is not implemented!");
				}				
			}
			catch (WebException ex)
			{
				// A WebException with no HTTP response, such as a timeout or DNS failure, leaves
				// the status code at OK with the exception set.
				HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
				apiResponse.Exception = ex;

				// The error body is read only when a positive content length is reported, so
				// chunked error bodies are left empty.
				if (httpWebResponse != null && httpWebResponse.ContentLength > 0)
				{
					try
					{
						Encoding encode = System.Text.Encoding.GetEncoding("UTF-8");
						StreamReader readStream = new StreamReader(httpWebResponse.GetResponseStream(), encode);
						apiResponse.Body = readStream.ReadToEnd();
						readStream.Close();
					}
					catch (Exception)
					{

					}
				}

				if (httpWebResponse != null)
				{
					apiResponse.StatusCode = httpWebResponse.StatusCode;
					httpWebResponse.Close();
					return apiResponse;
				}

				return apiResponse;
			}
		}

		/// <summary>
		/// Gets the Token.
		/// </summary>
		/// <param name="access_token">The access_token.</param>
		/// <returns></returns>
		private bool GetToken(out string access_token)
		{
			// The cached token is dropped once its expiry time is reached, which forces a new
			// sign-in.
			if (DateTime.Now >= this._access_token_expires)
			{
				// Token Expired - Refresh!
				_access_token = null;
			}

			if (_access_token != null)
			{
				access_token = _access_token;
				return true;
			}

			// Need to get Access Token using Connected app or Sign in - Oauth2 Token
			GetAuthDetails(out string requestUri, out string data);

			try
			{
				using (WebClientExtension client = new WebClientExtension())
				{
					client.SetTimeOutIfHasValue(Timeout);
					client.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);
					client.Encoding = System.Text.Encoding.UTF8;
					client.Headers[HttpRequestHeader.ContentType] = "application/json";
					var result = client.UploadString(new Uri(requestUri), "POST", data);
					AccessTokenResponse accessTokenResponse = JsonConvert.DeserializeObject<AccessTokenResponse>(result);

					if (accessTokenResponse != null)
					{
						if (!string.IsNullOrWhiteSpace(accessTokenResponse.AccessToken))
						{
							// Store token.
							_access_token = accessTokenResponse.AccessToken;
							access_token = _access_token;
							// The expiry is stored only after a non-blank token arrives, so a
							// failed sign-in retries on the next request.
							_access_token_expires = SetTokenExpirationTime(accessTokenResponse);

							return true;
						}
					}
				}
			}
			catch(Exception ex)
			{
				// In connected-apps mode a failed request is rethrown, so the caller sees the cause.
				Trace.WriteLine (ex.Message);
				_log.Error("Failed to obtain CloudHub access token.", ex);

				if (_useConnectedApps)
				{
					throw;
				}
			}

			access_token = null;
			// Connected apps return true even without a token, so basic auth is never tried for
			// them.
			return this._useConnectedApps;
		}

		/// <summary>
		/// Sets the token expiration time.
		/// </summary>
		/// <param name="accessTokenResponse">The access token response.</param>
		/// <returns></returns>
		private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
		{
			// The login response gives no expiry time, so the token is kept for 23 hours.
			if (!_useConnectedApps)
			{
				// Default to 1 day, -1 hour, since Anypoint does not provide a expiry date time property
				// https://help.mulesoft.com/s/article/Mule-4-Authentication-Token-does-not-indicate-an-expiry-date-and-time
				return DateTime.Now.AddHours(23);
			}

			// Connected-app tokens are renewed 300 seconds early, so an ExpiresIn of 3600 gives
			// 3300; a missing ExpiresIn gives 3000.
			double totalSeconds = accessTokenResponse.ExpiresIn - 300 ?? 3000;
			return DateTime.Now.AddSeconds(totalSeconds);
		}		

		/// <summary>
		/// Gets the authentication details.
		/// </summary>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="data">The data.</param>
		private void GetAuthDetails(out string requestUri, out string data)
		{
			// Connected apps use the client-credentials grant; other logins post a username and
			// password to the login endpoint.
			if (_useConnectedApps)
			{
				data = JsonConvert.SerializeObject(new
				{
					client_id = _authId,
					client_secret = _authSecret,
					grant_type = "client_credentials"
				});

				// The token endpoint follows the EU flag and not any base URI given.
				requestUri = (AccountsBaseUri ?? (this._isEUPanel ? "https://eu1.anypoint.mulesoft.com/" : "https://anypoint.mulesoft.com/")) + "accounts/api/v2/oauth2/token";
			}
			else
			{
				data = JsonConvert.SerializeObject(new
				{
					username = _authId,
					password = _authSecret
				});

				requestUri = (AccountsBaseUri ?? (this._isEUPanel ? "https://eu1.anypoint.mulesoft.com/" : "https://anypoint.mulesoft.com/")) + "accounts/login";
			}
		}

		/// <summary>
		/// Posts the monitoring request.
		/// </summary>
		/// <param name="requestUri">The request URI.</param>
		/// <returns></returns>
		public ApiResponse PostMonitoringRequest(string requestUri)
		{
			// Hardcoding payload again...
			return SendRequest(requestUri, "{\"ids\":[\"4671101\"]}", "POST");
		}
	}
}
