/*
 * Holds the result of an API call: the request, status code, any exception, body text and headers.
 */
using System.Net;

namespace Gallerel.Libraries.Agent.Dtos.Actions;

public class ApiResponseDto
{
    public IApiRequest Request { get; set; }

    public HttpStatusCode StatusCode { get; set; }

    public Exception Exception { get; set; }

    public string Body { get; set; }

    public Dictionary<string, string> Headers { get; set; }
}
