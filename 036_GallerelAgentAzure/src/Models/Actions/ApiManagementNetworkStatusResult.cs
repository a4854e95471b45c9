/*
 * Holds the outcome of a network status check for one service together with a list of connectivity
 * entries, one per dependency. The two factories set Success and keep ConnectivityStatuses from
 * ever being null: Succeeded replaces a null argument with an empty list, and Failed leaves the
 * property initializer's list in place. Each ApiManagementConnectivityStatus reports health
 * through IsHealthy, which compares Status with "Connected" or "Success" while ignoring case. So
 * "connected" counts as healthy, while "Disconnected", "Unknown" or any other text does not.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an API Management network status check.
/// </summary>
public class ApiManagementNetworkStatusResult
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
    /// The name of the API Management service.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    /// Detailed error information (populated on failure).
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// List of connectivity checks and their statuses.
    /// </summary>
    public List<ApiManagementConnectivityStatus> ConnectivityStatuses { get; set; } = new();

    /// <summary>
    /// Creates a result instance for successful status check completion.
    /// </summary>
    public static ApiManagementNetworkStatusResult Succeeded(
        string serviceName,
        string message,
        List<ApiManagementConnectivityStatus>? connectivityStatuses = null)
    {
        // A non-null list is stored as the same instance, not copied, so later changes the caller
        // makes to it show up in this result. Success true describes the check itself and does not
        // imply that every entry's IsHealthy is true.
        return new ApiManagementNetworkStatusResult
        {
            Success = true,
            ServiceName = serviceName,
            Message = message,
            ConnectivityStatuses = connectivityStatuses ?? new List<ApiManagementConnectivityStatus>()
        };
    }

    /// <summary>
    /// Creates a result instance for a failed status check operation.
    /// </summary>
    public static ApiManagementNetworkStatusResult Failed(
        string serviceName,
        string message,
        string? errorMessage = null)
    {
        // No connectivity list is accepted here; the result keeps the empty list from the property
        // initializer, so iterating ConnectivityStatuses on a failure never throws and yields
        // nothing.
        return new ApiManagementNetworkStatusResult
        {
            Success = false,
            ServiceName = serviceName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// Gets the timestamp when the status check occurred.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;
}

/// <summary>
/// Represents connectivity status for a single external dependency.
/// </summary>
public class ApiManagementConnectivityStatus
{
    /// <summary>
    /// The name of the external resource or service being checked.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// The connectivity status (e.g., "Connected", "Disconnected", "Unknown").
    /// </summary>
    public required string Status { get; set; }

    /// <summary>
    /// Optional resource identifier or endpoint description.
    /// </summary>
    public string? Resource { get; set; }

    /// <summary>
    /// Optional resource type information.
    /// </summary>
    public string? ResourceType { get; set; }

    /// <summary>
    /// Optional last status change timestamp.
    /// </summary>
    public DateTimeOffset? LastStatusChange { get; set; }

    /// <summary>
    /// Optional last updated timestamp.
    /// </summary>
    public DateTimeOffset? LastUpdated { get; set; }

    /// <summary>
    /// Optional error message if there's an issue with the connectivity check.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Indicates whether the status is healthy (Connected or Success).
    /// </summary>
    public bool IsHealthy => 
        string.Equals(Status, "Connected", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(Status, "Success", StringComparison.OrdinalIgnoreCase);
}
