namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of a Function action operation (invoke, keys, history).
/// </summary>
public class FunctionActionResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the result message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// Gets or sets the invocation ID (for invoke operations).
    /// </summary>
    public string? InvocationId { get; set; }

    /// <summary>
    /// Gets or sets the response body from the function (for invoke operations).
    /// </summary>
    public string? ResponseBody { get; set; }

    /// <summary>
    /// Gets or sets the HTTP status code from the function (for invoke operations).
    /// </summary>
    public int? StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the result was generated.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static FunctionActionResult Succeeded(
        string message,
        string? invocationId = null,
        string? responseBody = null,
        int? statusCode = null)
    {
        // All invoke fields are optional, because this type also serves non-invoke operations.
        // StatusCode holds the function's own HTTP status, independent of Success, so a success
        // result can still carry an error status code.
        return new FunctionActionResult
        {
            Success = true,
            Message = message,
            InvocationId = invocationId,
            ResponseBody = responseBody,
            StatusCode = statusCode
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static FunctionActionResult Failed(
        string message,
        string? errorMessage = null)
    {
        // InvocationId, ResponseBody and StatusCode stay null on failure.
        return new FunctionActionResult
        {
            Success = false,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}
