/*
 * Sends GET and POST requests to one fixed base address and returns each result as an ApiResponse,
 * so HTTP errors come back as data rather than as exceptions. GetRequest and PostRequest join the
 * base address to a relative path and hand the URL to SendRequest. SendRequest picks the
 * WebClientExtension call from the method name. If a WebException is thrown, SendRequest copies
 * the error response's status code and body into the result. Set Timeout before a call if the
 * client's default should not be used.
 */
using Gallerel.Libraries.Api.Extensions;
using System;
using System.IO;
using System.Net;
using System.Text;
using Gallerel.Libraries.Api;

namespace Gallerel.LogAgent.IBMIntegrationBus.Helpers
{
    public class LogApiConnectionManager
    {
        /// <summary>
        /// The base address is joined to request paths with plain concatenation and no separator,
        /// so it must already end with a slash. Run adds one before creating this manager.
        /// </summary>
        private string baseUri;
        public LogApiConnectionManager(string apiURL)
        {
            baseUri = apiURL;
        }

        /// <summary>
        /// Null leaves the client's own timeout in place. Any other value is multiplied by 1000, so
        /// the 60 that Run sets becomes 60000.
        /// </summary>
        public int? Timeout { get; set; }

        /// <summary>
        /// Method used to GET data from an external URL (endpoint), like OData endpoints
        /// </summary>
        public ApiResponse GetRequest(string requestUri)
        {
            var requestUrl = baseUri + requestUri;

            return SendRequest(requestUrl, null, "GET");
        }

        public ApiResponse PostRequest(string requestUri, string data)
        {
            var requestUrl = baseUri + requestUri;

            return SendRequest(requestUrl, data, "POST");
        }

        /// <summary>
        /// Method to send request
        /// </summary>
        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            // The status starts as OK and is changed only in the WebException handler. A
            // WebException that carries no response therefore leaves OK, with Exception set and
            // Body null.
            var response = new ApiResponse { StatusCode = HttpStatusCode.OK };

            try
            {
                using (var client = new WebClientExtension())
                    {
                    if (Timeout != null)
                    {
                        client.Timeout = Timeout.Value * 1000;
                    }

                    client.Encoding = Encoding.UTF8;

                    client.Headers[HttpRequestHeader.ContentType] = "application/json";

                    // string.Compare is case-sensitive, so only the exact upper-case names "GET",
                    // "POST" and "PUT" are matched.
                    if (string.Compare(method, "GET") == 0)
                    {
                        response.Body = client.DownloadString(new Uri(requestUri));
                    }
                    else if (string.Compare(method, "POST") == 0 ||
                             string.Compare(method, "PUT") == 0)
                    {
                        // A null body is sent as an empty string.
                        if (data == null)
                        {
                            data = string.Empty;
                        }

                        response.Body = client.UploadString(new Uri(requestUri), method, data);
                    }
                    else
                    {
                        // This exception is not a WebException, so the catch below does not handle
                        // it and it reaches the caller.
                        throw new Exception("Method '" + method + "' is not implemented!");
                    }
                }
            }
            catch (WebException ex)
            {
                var exceptionResponse = (HttpWebResponse)ex.Response;
                response.Exception = ex;

                // Try to fetch the body...
                if (exceptionResponse != null && exceptionResponse.ContentLength > 0)
                {
                    // Reading the error body is best effort. A failure here is swallowed, so the
                    // status code below is still copied.
                    try
                    {
                        Encoding encoding = Encoding.GetEncoding("UTF-8");
                        var streamReader = new StreamReader(exceptionResponse.GetResponseStream(), encoding);
                        response.Body = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                    catch (Exception) { }
                }

                if (exceptionResponse != null)
                {
                   // The real HTTP status, for example NotFound, replaces the initial OK. Callers
                   // branch on this value.
                   response.StatusCode = exceptionResponse.StatusCode;
                   exceptionResponse.Close();
                }
            }

            return response;
        }


    }
}
