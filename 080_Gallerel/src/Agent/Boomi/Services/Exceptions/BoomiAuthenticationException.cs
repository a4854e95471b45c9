using System.Net;

namespace Gallerel.Agent.Boomi.Services.Exceptions;

/// <summary>
/// Exception thrown when authentication with Boomi API fails.
/// </summary>
public class BoomiAuthenticationException : BoomiApiException
{
    /// <summary>
    /// Gets the account name or ID that failed authentication.
    /// </summary>
    public string? AccountName { get; }

    /// <summary>
    /// Gets a value indicating whether token-based authentication was used.
    /// </summary>
    public bool UsingTokenAuth { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiAuthenticationException"/> class.
    /// </summary>
    /// <param name="message">The exception message.</param>
    /// <param name="accountName">The account name or ID (optional).</param>
    /// <param name="usingTokenAuth">Whether token auth was used.</param>
    /// <param name="responseBody">The response body content (optional).</param>
    /// <param name="endpoint">The API endpoint that was called (optional).</param>
    /// <param name="innerException">The inner exception (optional).</param>
    public BoomiAuthenticationException(
        string message,
        string? accountName = null,
        bool usingTokenAuth = false,
        string? responseBody = null,
        string? endpoint = null,
        Exception? innerException = null)
        : base(message, HttpStatusCode.Unauthorized, responseBody, endpoint, innerException)
    {
        // Status is always Unauthorized, fixed by the base call, and callers cannot choose
        // another. AccountName may be null when the failing account was not given.
        AccountName = accountName;
        // Defaults to false, so an exception raised without this argument reports a password login
        // even if a token was used.
        UsingTokenAuth = usingTokenAuth;
    }
}
