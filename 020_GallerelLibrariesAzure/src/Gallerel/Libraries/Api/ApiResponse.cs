/*
 * Holds the result of one API call: the request that was sent, status code, any exception, body
 * and headers.
 */
using System.Net;

using Gallerel.Libraries.Api.Requests;

namespace Gallerel.Libraries.Api;

public class ApiResponse
{
    public IApiRequest Request { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    public Exception Exception { get; set; }
    public string Body { get; set; }
    public Dictionary<string, string> Headers { get; set; }
}
