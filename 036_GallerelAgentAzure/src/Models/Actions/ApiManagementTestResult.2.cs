namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Response model for API Management test action.
/// Contains HTTP response data from tested endpoint.
/// </summary>
public class ApiManagementTestResult
{
    /// <summary>
    /// Indicates whether the test operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Human-readable success or error message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The name of the API that was tested.
    /// </summary>
    public required string ApiName { get; set; }

    /// <summary>
    /// The APIM service name or identifier.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    /// HTTP status code returned by the API endpoint.
    /// </summary>
    public int? StatusCode { get; set; }

    /// <summary>
    /// Response body from the API call (if available).
    /// </summary>
    public string? ResponseBody { get; set; }

    /// <summary>
    /// Response time in milliseconds.
    /// </summary>
    public long? ResponseTimeMs { get; set; }

    /// <summary>
    /// Error message if the test failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// UTC timestamp when the test was executed.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful test result.
    /// </summary>
    public static ApiManagementTestResult Succeeded(
        string apiName,
        string serviceName,
        string message,
        int? statusCode = null,
        string? responseBody = null,
        long? responseTimeMs = null)
    {
        // Timestamp keeps its initializer, so it records when this object was built, not when the
        // HTTP call was made.
        return new ApiManagementTestResult
        {
            Success = true,
            ApiName = apiName,
            ServiceName = serviceName,
            Message = message,
            StatusCode = statusCode,
            ResponseBody = responseBody,
            ResponseTimeMs = responseTimeMs
        };
    }

    /// <summary>
    /// Creates a failed test result.
    /// </summary>
    public static ApiManagementTestResult Failed(
        string apiName,
        string serviceName,
        string message,
        string? errorMessage = null,
        int? statusCode = null)
    {
        // ResponseBody and ResponseTimeMs stay null on failure even when a response arrived; only
        // the status code is kept.
        return new ApiManagementTestResult
        {
            Success = false,
            ApiName = apiName,
            ServiceName = serviceName,
            Message = message,
            ErrorMessage = errorMessage,
            StatusCode = statusCode
        };
    }
}
