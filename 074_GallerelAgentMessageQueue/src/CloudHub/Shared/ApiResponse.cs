using System.Net;

namespace Gallerel.Agent.MessageQueue.CloudHub.Shared;

/// <summary>
/// Result of an HTTP call, with the body kept as raw text. Any JSON in it is left for the caller to
/// parse.
/// </summary>
public class ApiResponse
{
    /// <summary>
    /// Http Status code returned.
    /// </summary>
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// If an exception occured.
    /// </summary>
    public Exception Exception { get; set; }

    /// <summary>
    /// Content of the body. (If string, it's the expected value, else, json content.)
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// If present. Filled with any header value send in headers.
    /// </summary>
    public Dictionary<string, string> Headers { get; set; }

}
