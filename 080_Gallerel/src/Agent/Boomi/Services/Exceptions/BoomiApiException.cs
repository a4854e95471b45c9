using System.Net;

namespace Gallerel.Agent.Boomi.Services.Exceptions;

/// <summary>
/// Base exception class for all Boomi API-related errors.
/// </summary>
public class BoomiApiException : Exception
{
    /// <summary>
    /// Gets the HTTP status code returned by the Boomi API.
    /// </summary>
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// Gets the response body content (if available).
    /// </summary>
    public string? ResponseBody { get; }

    /// <summary>
    /// Gets the API endpoint that was called (if applicable).
    /// </summary>
    public string? Endpoint { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiApiException"/> class.
    /// </summary>
    /// <param name="message">The exception message.</param>
    /// <param name="statusCode">The HTTP status code (defaults to InternalServerError).</param>
    /// <param name="responseBody">The response body content (optional).</param>
    /// <param name="endpoint">The API endpoint that was called (optional).</param>
    /// <param name="innerException">The inner exception (optional).</param>
    public BoomiApiException(
        string message,
        HttpStatusCode statusCode = HttpStatusCode.InternalServerError,
        string? responseBody = null,
        string? endpoint = null,
        Exception? innerException = null)
        : base(message, innerException)
    {
        // Status defaults to InternalServerError when the caller gives none, so every instance
        // carries a code. Derived types pass Unauthorized or RequestTimeout instead.
        StatusCode = statusCode;
        // Body and endpoint stay null when not supplied, so consumers must check them before
        // reading.
        ResponseBody = responseBody;
        Endpoint = endpoint;
    }
}
