using System.Net;

namespace Gallerel.Agent.Boomi.Services.Exceptions;

/// <summary>
/// Exception thrown when a Boomi API operation times out.
/// </summary>
public class BoomiTimeoutException : BoomiApiException
{
    /// <summary>
    /// Gets the timeout duration that was exceeded.
    /// </summary>
    public TimeSpan Timeout { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiTimeoutException"/> class.
    /// </summary>
    /// <param name="message">The exception message.</param>
    /// <param name="timeout">The timeout duration that was exceeded.</param>
    /// <param name="endpoint">The API endpoint that was called (optional).</param>
    /// <param name="innerException">The inner exception (optional).</param>
    public BoomiTimeoutException(
        string message,
        TimeSpan timeout,
        string? endpoint = null,
        Exception? innerException = null)
        : base(message, HttpStatusCode.RequestTimeout, null, endpoint, innerException)
    {
        // StatusCode is always RequestTimeout and ResponseBody always null for this type. Timeout
        // holds the limit passed by the caller, not a measured duration.
        Timeout = timeout;
    }
}
