namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;

/// <summary>
///     Collected data for an API in Azure API Management.
/// </summary>
public class ApiData
{
    /// <summary>
    ///     When true, the subscription owning this API was unchecked in the admin UI and the resource
    ///     should be removed from Gallerel. No other fields are populated in this case.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    ///     The API name (revision-agnostic resource name).
    /// </summary>
    public required string ApiName { get; set; }

    /// <summary>
    ///     The human-readable display name.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    ///     The service name.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    ///     The resource group name.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    ///     The subscription display name.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    ///     URL path suffix for this API (e.g. "orders/v1").
    /// </summary>
    public string? Path { get; set; }

    /// <summary>
    ///     API type ("http" for REST, "soap" for SOAP, "websocket" for WebSocket).
    /// </summary>
    public string? ApiType { get; set; }

    /// <summary>
    ///     API revision identifier.
    /// </summary>
    public string? ApiRevision { get; set; }

    /// <summary>
    ///     API version string. Null when the API is not versioned.
    /// </summary>
    public string? ApiVersion { get; set; }

    /// <summary>
    ///     Whether the API uses versioning.
    /// </summary>
    public bool IsVersioned { get; set; }

    /// <summary>
    ///     Whether a product subscription key is required to call this API.
    /// </summary>
    public bool? SubscriptionRequired { get; set; }

    /// <summary>
    ///     Supported protocols (e.g. "http", "https").
    /// </summary>
    public List<string> Protocols { get; set; } = [];

    /// <summary>
    ///     URL of the backend service that API Management forwards calls to.
    /// </summary>
    public string? ServiceUrl { get; set; }

    /// <summary>
    ///     Number of operations defined in this API.
    /// </summary>
    public int OperationCount { get; set; }

    /// <summary>
    ///     Whether this is the current (latest) revision. Null if not evaluated.
    /// </summary>
    public bool? IsCurrent { get; set; }
}
