/*
 * Carries the outcome of a gateway test for one API on one service, built through the Succeeded or
 * Failed factory. Message, ApiName and ServiceName are required members, so any object initializer
 * must set them, and both factories do. A success carries response data, a failure carries error
 * text, and StatusCode may be present in either.
 */
using System;

namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an API Management action test.
/// </summary>
public class ApiManagementTestResult
{
    /// <summary>
    /// Indicates whether the operation succeeded or failed.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// A human-readable status message describing the result.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The name of the API that was tested.
    /// </summary>
    public required string ApiName { get; set; }

    /// <summary>
    /// The name of the API Management service.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    /// The HTTP status code returned by the gateway (populated on success).
    /// </summary>
    public int? StatusCode { get; set; }

    /// <summary>
    /// The response body returned by the gateway (populated on success).
    /// </summary>
    public string? ResponseBody { get; set; }

    /// <summary>
    /// The elapsed time in milliseconds for the test request.
    /// </summary>
    public long? ResponseTimeMs { get; set; }

    /// <summary>
    /// Detailed error information (populated on failure).
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Creates a result instance for successful test completion.
    /// </summary>
    public static ApiManagementTestResult Succeeded(
        string apiName,
        string serviceName,
        string message,
        int? statusCode = null,
        string? responseBody = null,
        long? responseTimeMs = null)
    {
        // ErrorMessage is left null, so it is meaningful only when Success is false. Timestamp
        // gets its initializer value here, at the moment the factory builds the object, even
        // though it is declared further down.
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
    /// Creates a result instance for a failed test operation.
    /// </summary>
    public static ApiManagementTestResult Failed(
        string apiName,
        string serviceName,
        string message,
        string? errorMessage = null,
        int? statusCode = null)
    {
        // ResponseBody and ResponseTimeMs stay null; a status code can still be recorded for a
        // failed test.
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

    /// <summary>
    /// Gets the timestamp when the test occurred.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;
}
