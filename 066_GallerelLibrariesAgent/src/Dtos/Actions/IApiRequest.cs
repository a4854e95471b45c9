namespace Gallerel.Libraries.Agent.Dtos.Actions;

using System.Net.Http;

/// <summary>
/// Represents a Api Request
/// </summary>
public interface IApiRequest
{
    /// <summary>
    /// Gets or sets the body of the request.
    /// </summary>
    string Body { get; set; }

    /// <summary>
    /// Add http request headers.
    /// </summary>
    Dictionary<string, string> Headers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the HTTP request method.
    /// </summary>
    ApiRequestMethod Method { get; set; }

    /// <summary>
    /// Gets the URI representing the requested resource.
    /// </summary>
    string Uri { get; set; }

}
