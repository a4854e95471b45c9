/*
 * Sends GET, POST or PUT requests to paths under a fixed base URL and returns the outcome as an
 * ApiResponse, catching WebExceptions instead of letting them propagate. GetRequest and
 * PostRequest build the full address through FormatUrl, then SendRequest opens a fresh
 * WebClientExtension per call with the optional Timeout and a JSON content type. On a
 * WebException, the exception, any response body and the HTTP status code are copied into the
 * result.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Flurl;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Gallerel.Agent.AzureLogicApps.Managers
{
    public class LogApiConnectionManager
    {
        private readonly string _baseUri;

        public LogApiConnectionManager(string apiURL)
        {
            _baseUri = apiURL;
        }

        public Int32? Timeout { get; set; }

        public ApiResponse GetRequest(String partUri)
        {
            var url = FormatUrl(partUri);

            return SendRequest(url.ToString(), null, "GET");
        }

        private Flurl.Url FormatUrl(String partUri)
        {
            var url = new Url(_baseUri);
            url.AppendPathSegments(partUri.Split('/'));

            return url;
        }

        public ApiResponse PostRequest(String partUri, String data)
        {
            var url = FormatUrl(partUri);
            var result = SendRequest(url.ToString(), data, "POST");

            return result;
        }

        private ApiResponse SendRequest(String requestUri, String data, String method)
        {
            // Status starts as OK and changes only when a WebException carries a response, so
            // callers must check Exception as well as StatusCode.
            var result = new ApiResponse
            {
                StatusCode = HttpStatusCode.OK
            };

            try
            {
                using (var client = new WebClientExtension())
                {
                    // Timeout is held in seconds and converted here, so 30 becomes 30000
                    // milliseconds.
                    if (this.Timeout.HasValue)
                        client.Timeout = this.Timeout.Value * 1000; // Miliseconds

                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";

                    // String.Compare is case-sensitive, so "get" falls through to the
                    // not-implemented exception, which this method does not catch.
                    if (String.Compare(method, "GET") == 0)
                    {
                        result.Body = client.DownloadString(new Uri(requestUri));
                    }
                    else if (String.Compare(method, "POST") == 0 || String.Compare(method, "PUT") == 0)
                    {
                        // A null body is sent as an empty string.
                        if (data == null)
                            data = "";

                        result.Body = client.UploadString(new Uri(requestUri), method, data);
                    }
                    else
                        throw new Exception($"Method '{method}' is not implemented!");
                }
            }
            catch (WebException webException)
            {
                var webResponse = (HttpWebResponse)webException.Response;
                result.Exception = webException;

                // The body is read only when a positive Content-Length was reported; a response
                // without that header reports -1 and its body is skipped.
                if (webResponse != null && webResponse.ContentLength > 0)
                {
                    // Read failures are swallowed, leaving Body unset while Exception and
                    // StatusCode are still filled in.
                    try
                    {
                        var encode = Encoding.GetEncoding("UTF-8");
                        using (var readStream = new StreamReader(webResponse.GetResponseStream(), encode))
                        {
                            result.Body = readStream.ReadToEnd();
                            readStream.Close();
                        }
                    }
                    catch { }
                }
                if (webResponse != null)
                {
                    result.StatusCode = webResponse.StatusCode;
                    webResponse.Close();
                }
            }

            return result;
        }
    }
}
