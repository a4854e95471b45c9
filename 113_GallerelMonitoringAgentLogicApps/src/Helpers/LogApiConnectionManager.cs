/*
 * Sends GET and POST calls to an API whose base address is set once, and returns the outcome as an
 * ApiResponse rather than throwing on HTTP errors. GetRequest and PostRequest add the base address
 * to the path and pass the call to SendRequest. SendRequest uses a WebClientExtension with UTF-8
 * and a JSON content type. On a WebException it copies the body, status code and exception into
 * the result; any other exception reaches the caller.
 */
using System;
using System.IO;
using System.Text;
using Gallerel.Libraries.Api;
using System.Net;
using Gallerel.Libraries.Api.Extensions;

namespace Gallerel.MonitoringAgent.LogicApps.Helpers
{
    public class LogApiConnectionManager
    {
        /// <summary>
        /// Joined to each request path with no separator, so a base of "api" and a path of "/logs"
        /// give "api/logs"; one side must supply the slash.
        /// </summary>
        string baseUri;

        public LogApiConnectionManager(string apiURL)
        {
            baseUri = apiURL;
        }

        /// <summary>
        /// Null keeps the client's own timeout; otherwise the value is multiplied by 1000, so 30 is
        /// passed as 30000.
        /// </summary>
        public int? Timeout { get; set; } = null;

        public ApiResponse GetRequest(string requestUri)
        {
            var url = string.Format("{0}{1}", baseUri, requestUri);
            return SendRequest(url, null, "GET");
        }

        public ApiResponse PostRequest(string requestUri, string data)
        {
            var url = string.Format("{0}{1}", baseUri, requestUri);
            return SendRequest(url, data, "POST");
        }


        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            var result = new ApiResponse();
            // Preset to OK and replaced only when a WebException carries a response, so a failure
            // with no response, such as an unresolved host, leaves OK with Exception set; check
            // Exception as well.
            result.StatusCode = HttpStatusCode.OK;
            try
            {
                using (var client = new WebClientExtension())
                {
                    if (this.Timeout != null)
                    {
                        client.Timeout = this.Timeout.Value * 1000;
                    }
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // string.Compare is case-sensitive here, so only the exact uppercase verbs
                    // match; any other verb reaches the plain exception below, which propagates.
                    if (string.Compare(method, "GET") == 0)
                    {
                        result.Body = client.DownloadString(new Uri(requestUri));
                    }
                    else if (string.Compare(method, "POST") == 0 || string.Compare(method, "PUT") == 0)
                    {
                        if (data == null)
                        {
                            data = "";
                        }
                        result.Body = client.UploadString(new Uri(requestUri), method, data);
                    }
                    else
                    {
                        throw new Exception(string.Format("Method '{0}' is not implemented!", method));
                    }
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = (HttpWebResponse)ex.Response;
                result.Exception = ex;
                // The error body is read only when the server states a positive length; an unknown
                // length (-1) leaves Body null, and read failures are swallowed so the status code
                // is still recorded.
                if (response != null && response.ContentLength > 0)
                {
                    try
                    {
                        var encoding = System.Text.Encoding.GetEncoding("UTF-8");
                        StreamReader stream = new StreamReader(response.GetResponseStream(), encoding);
                        result.Body = stream.ReadToEnd();
                        stream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (response != null)
                {
                    result.StatusCode = response.StatusCode;
                    response.Close();
                }
            }
            return result;
        }
    }
}
