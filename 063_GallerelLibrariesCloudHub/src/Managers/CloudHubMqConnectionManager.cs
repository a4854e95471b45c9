using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;

using Gallerel.Libraries.Api;

using Newtonsoft.Json;

using Gallerel.Libraries.CloudHub.Model;
using Gallerel.Libraries.Api.Extensions;

namespace Gallerel.Libraries.CloudHub.Managers;

/// <summary>
/// Manager for handling Cloud Hub Connection
/// </summary>
public class CloudHubMqConnectionManager
{
    private readonly string _userName;

    private readonly string _password;

    private readonly string _environment;

    private readonly string _environmentId;

    private readonly string _fullUserName;

    /// <summary>
    /// Which base url to use when calling
    /// </summary>
    public string _baseUri = "https://anypoint.mulesoft.com/mq/admin/api/v1/";

    private string _access_token;

    /// <summary>
    /// Starts at MinValue so the first GetToken call always treats the cached token as expired and
    /// signs in.
    /// </summary>
    private DateTime _access_token_expires = DateTime.MinValue;

    /// <summary>
    /// Main constructor for this class
    /// </summary>
    /// <param name="userName">Cloud Hub Username</param>
    /// <param name="password">Cloud Hub Password</param>
    /// <param name="organizationId">The Anypoint Organization BusinessId</param>
    /// <param name="environment">The Name of the environment to connect to, typically "Cloudhub"</param>
    /// <param name="environmentId">The Id of the environment to connect to</param>
    public CloudHubMqConnectionManager(string userName, string password, string organizationId, string environment, string environmentId)
    {
        Timeout = null;

        _userName = userName;
        _password = password;

        _environment = environment;
        _environmentId = environmentId;

        // A null environment leaves the user name bare; an empty string would still append "@",
        // giving "user@".
        if (_environment != null)
        {
            _fullUserName = _userName + "@" + _environment;
        }
        else
        {
            _fullUserName = _userName;
        }
    }

    /// <summary>
    /// Gets or sets a value in seconds to use as Timeout in all calls against Api.
    /// Null value results in the "Default" timeout value for using HTTPClient.
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// Performs HTTP Get Request
    /// </summary>
    /// <param name="requestUri">Relative URI path to resource</param>
    /// <returns>Result from Cloud Hub API</returns>
    public ApiResponse GetRequest(string requestUri)
    {
        var result = new ApiResponse();

        var finalUrl = _baseUri + requestUri;

        // The ApiResponse created above is replaced here, so its initial value is never returned.
        result = SendRequest(finalUrl, null, "GET");

        return result;
    }

    /// <summary>
    /// Performs HTTP Post Request
    /// </summary>
    /// <param name="requestUri">Relative URI path to resource</param>
    /// <param name="data">Data as JSON</param>
    /// <returns>Result from Cloud Hub API</returns>
    public ApiResponse PostRequest(string requestUri, string data)
    {
        var result = new ApiResponse();

        var finalUrl = _baseUri + requestUri;

        result = SendRequest(finalUrl, data, "POST");

        return result;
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
                if (Timeout != null)
                {
                    // Timeout is in seconds and the client expects milliseconds: 30 becomes 30000.
                    client.Timeout = Timeout.Value * 1000;
                }

                client.Encoding = Encoding.UTF8;

                client.Headers[HttpRequestHeader.ContentType] = "application/json";

                // The environment header is sent only when an environment id was given.
                if (_environmentId != null)
                {
                    client.Headers.Add("X-ANYPNT-ENV-ID", _environmentId);
                }

                // Check if we can use Bearer token
                if (GetToken(out string token))
                {
                    client.Headers[HttpRequestHeader.Authorization] = $"Bearer {token}";
                }
                else
                {
                    // ClientId and ClientSecret not supported for MQ Admin API

                    // Use normal password
                    // Encode username and password into base64 for Authorization header
                    string auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(_fullUserName + ":" + _password));
                    client.Headers[HttpRequestHeader.Authorization] = $"Basic {auth}";
                }

                // The method match is ordinal and case-sensitive, so "get" falls through to the
                // not-implemented exception.
                var method_is_get = string.Compare(method, "GET") == 0;
                var method_is_post = string.Compare(method, "POST") == 0;
                var method_is_put = string.Compare(method, "PUT") == 0;

                if (method_is_get)
                {
                    result.Body = client.DownloadString(requestUri);
                }
                else if (method_is_post || method_is_put)
                {
                    if (data == null)
                    {
                        data = "";  // Avoid "The remote server returned an error: (411) Length Required."
                    }

                    result.Body = client.UploadString(requestUri, method, data);
                }
                else
                {
                    // This exception is not a WebException, so it is not caught below and reaches
                    // the caller.
                    throw new Exception($"Method '{method}' is not implemented!");
                }
            }
        }
        catch (WebException exception)
        {
            // Response is null for failures with no HTTP reply, such as timeouts or name
            // resolution errors; StatusCode then stays OK and only Exception marks the failure.
            var response = exception.Response as HttpWebResponse;

            result.Exception = exception;

            if (response != null)
            {
                // A ContentLength of -1 (unknown length, such as a chunked reply) also skips
                // reading the error body.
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

                // The status is copied from the error response, so callers see the real HTTP code
                // rather than the OK default.
                result.StatusCode = response.StatusCode;

                response.Close();
            }
        }

        return result;
    }

    private bool GetToken(out string access_token)
    {
        // The same UTC instant is used both for the expiry check and as the base of the new
        // expiry.
        var utcNow = System.DateTime.UtcNow;

        if (utcNow >= _access_token_expires)
        {
            _access_token = null;
        }

        if (_access_token != null)
        {
            access_token = _access_token;

            return true;
        }

        string login_url = "https://anypoint.mulesoft.com/accounts/login";

        try
        {
            using (var client = new WebClientExtension())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";

                // The credentials are sent as a JSON body.
                var jsonResponse = client.UploadString(login_url, "POST", JsonConvert.SerializeObject(new { username = _userName, password = _password }));
                var response = JsonConvert.DeserializeObject<AccessTokenResponse>(jsonResponse);

                if (response != null && !string.IsNullOrWhiteSpace(response.AccessToken))
                {
                    _access_token = response.AccessToken;

                    // Validate token for, well, a day.
                    access_token = _access_token;
                    // The cached token is reused for 23 hours from this sign-in, whatever lifetime
                    // the server grants.
                    _access_token_expires = utcNow.AddHours(23);

                    return true;
                }
            }
        }
        catch (Exception exception)
        {
            // A failed sign-in is only traced; the caller falls back to Basic authentication.
            Trace.WriteLine(exception.Message);
        }

        access_token = null;

        return false;
    }
}
