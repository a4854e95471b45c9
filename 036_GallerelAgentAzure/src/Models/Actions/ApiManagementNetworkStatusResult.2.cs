namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Response model for API Management network status action.
/// Contains connectivity status of reachable resources.
/// </summary>
public class ApiManagementNetworkStatusResult
{
    /// <summary>
    /// Indicates whether the network status check was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Human-readable success or error message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The APIM service name or identifier.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    /// Connectivity status of reachable resources.
    /// </summary>
    public List<ApiManagementConnectivityStatus> ConnectivityStatuses { get; set; } = new();

    /// <summary>
    /// Error message if the check failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// UTC timestamp when the check was executed.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful network status result.
    /// </summary>
    public static ApiManagementNetworkStatusResult Succeeded(
        string serviceName,
        string message,
        List<ApiManagementConnectivityStatus>? connectivityStatuses = null)
    {
        // A null list becomes an empty one, so ConnectivityStatuses is never null for callers
        // reading a successful result.
        return new ApiManagementNetworkStatusResult
        {
            Success = true,
            ServiceName = serviceName,
            Message = message,
            ConnectivityStatuses = connectivityStatuses ?? new()
        };
    }

    /// <summary>
    /// Creates a failed network status result.
    /// </summary>
    public static ApiManagementNetworkStatusResult Failed(
        string serviceName,
        string message,
        string? errorMessage = null)
    {
        // ConnectivityStatuses keeps its empty-list initializer, so a failed result holds zero
        // entries rather than null.
        return new ApiManagementNetworkStatusResult
        {
            Success = false,
            ServiceName = serviceName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}

/// <summary>
/// Represents the connectivity status of an Azure API Management resource.
/// </summary>
public class ApiManagementConnectivityStatus
{
    /// <summary>
    /// Name of the connectivity check (e.g., "AzurePortal", "ControlPlane", "StorageAccount").
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Connectivity status (e.g., "Success", "Failure", "Pending").
    /// </summary>
    public required string Status { get; set; }

    /// <summary>
    /// The resource or endpoint being checked (e.g., domain name, IP address).
    /// </summary>
    public string? Resource { get; set; }

    /// <summary>
    /// Type of resource (e.g., "DNS", "TCP", "HTTPS").
    /// </summary>
    public string? ResourceType { get; set; }

    /// <summary>
    /// Timestamp of the last status change.
    /// </summary>
    public DateTimeOffset? LastStatusChange { get; set; }

    /// <summary>
    /// Timestamp of the last status check.
    /// </summary>
    public DateTimeOffset? LastUpdated { get; set; }

    /// <summary>
    /// Error message if the connectivity check failed.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Indicates whether the status is considered healthy.
    /// </summary>
    public bool IsHealthy => string.Equals(Status, "Connected", StringComparison.OrdinalIgnoreCase)
        || string.Equals(Status, "Success", StringComparison.OrdinalIgnoreCase);
}
