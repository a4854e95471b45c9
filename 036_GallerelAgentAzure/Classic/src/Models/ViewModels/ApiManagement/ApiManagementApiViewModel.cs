namespace Gallerel.Agent.Azure.Models.ViewModels.ApiManagement;

/// <summary>
/// Represents an individual API status in an Azure API Management service.
/// </summary>
/// <remarks>
/// This view model is used by the API status dashboard to display
/// a collection of APIs and their endpoint configurations.
/// Supports REST, SOAP, WebSocket, and GraphQL API types.
/// </remarks>
public class ApiManagementApiViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the API name (display name of the API resource).
    /// </summary>
    public string? ApiName { get; set; }

    /// <summary>
    /// Gets or sets the name of the API Management service this API belongs to.
    /// </summary>
    public string? ServiceName { get; set; }

    /// <summary>
    /// Gets or sets the routing path for this API (e.g., "api/v1").
    /// </summary>
    /// <remarks>
    /// This is the suffix appended to the service gateway URL.
    /// Full URL: https://{service}.azure-api.net/{path}
    /// </remarks>
    public string? Path { get; set; }

    /// <summary>
    /// Gets or sets the API type (e.g., "http", "soap", "websocket", "graphql").
    /// </summary>
    public string? ApiType { get; set; }

    /// <summary>
    /// Gets or sets the formatted API type for display (e.g., "REST", "SOAP", "WebSocket", "GraphQL").
    /// </summary>
    public string? ApiTypeDisplay { get; set; }

    /// <summary>
    /// Gets or sets the supported protocols.
    /// </summary>
    public List<string> Protocols { get; set; } = [];

    /// <summary>
    /// Gets or sets the supported protocols as a formatted string.
    /// </summary>
    public string? ProtocolsDisplay { get; set; }

    /// <summary>
    /// Gets or sets the API revision (e.g., "1", "2-beta").
    /// </summary>
    public string? ApiRevision { get; set; }

    /// <summary>
    /// Gets or sets the API version (if versioning is enabled).
    /// </summary>
    public string? ApiVersion { get; set; }

    /// <summary>
    /// Gets or sets the version set ID (if this API is part of a versioned API set).
    /// </summary>
    public string? ApiVersionSetId { get; set; }

    /// <summary>
    /// Gets or sets whether this API is part of a versioned API set.
    /// </summary>
    public bool IsVersioned { get; set; }

    /// <summary>
    /// Gets or sets whether subscription is required to access this API.
    /// </summary>
    public bool? SubscriptionRequired { get; set; }

    /// <summary>
    /// Gets or sets the backend service URL.
    /// </summary>
    public string? ServiceUrl { get; set; }

    /// <summary>
    /// Gets or sets the number of operations in this API.
    /// </summary>
    public int OperationCount { get; set; }

    /// <summary>
    /// Gets or sets whether this API is the current revision.
    /// </summary>
    public bool? IsCurrent { get; set; }

    /// <summary>
    /// Gets or sets whether the API is enabled.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets a numeric status code.
    /// </summary>
    /// <remarks>
    /// Values:
    /// - 0 = OK (Active and healthy)
    /// - 1 = INACTIVE (Disabled or not current)
    /// - 2 = ERROR (Status could not be retrieved)
    /// </remarks>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the full API gateway URL (service URL + path).
    /// </summary>
    public string? FullApiUrl { get; set; }

    /// <summary>
    /// Creates a view model for an API with basic status information.
    /// </summary>
    /// <param name="apiName">The API name.</param>
    /// <param name="serviceName">The API Management service name.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="displayName">The friendly display name.</param>
    /// <param name="path">The routing path.</param>
    /// <param name="apiType">The API type.</param>
    /// <param name="isCurrent">The current revision flag.</param>
    /// <returns>A new ApiManagementApiViewModel instance.</returns>
    public static ApiManagementApiViewModel FromApi(
        string apiName,
        string serviceName,
        string resourceGroupName,
        string? displayName = null,
        string? path = null,
        string? apiType = null,
        bool? isCurrent = null)
    {
        // Only an explicit false disables the API; null, meaning the revision flag is unknown, is
        // treated the same as true. So FromApi with no isCurrent gives StatusCode 0 and Status
        // "Enabled".
        var isEnabled = isCurrent != false;  // Default to enabled unless explicitly not current
        // The raw ApiType is kept beside its display form, so filtering on ApiType still uses the
        // source value.
        var typeDisplay = FormatApiType(apiType);

        // DisplayName falls back to apiName, so the dashboard always has a label to show. This
        // path never sets StatusCode 2; only WithError does.
        return new ApiManagementApiViewModel
        {
            ApiName = apiName,
            Name = apiName,
            DisplayName = displayName ?? apiName,
            ServiceName = serviceName,
            ResourceGroupName = resourceGroupName,
            Path = path,
            ApiType = apiType,
            ApiTypeDisplay = typeDisplay,
            IsCurrent = isCurrent,
            IsEnabled = isEnabled,
            StatusCode = isEnabled ? 0 : 1,
            Status = isEnabled ? "Enabled" : "Disabled",
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.ApiManagement/service/apis"
        };
    }

    /// <summary>
    /// Creates a view model with detailed API configuration.
    /// </summary>
    /// <param name="apiName">The API name.</param>
    /// <param name="serviceName">The API Management service name.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="displayName">The friendly display name.</param>
    /// <param name="description">The API description.</param>
    /// <param name="path">The routing path.</param>
    /// <param name="apiType">The API type.</param>
    /// <param name="protocols">The supported protocols.</param>
    /// <param name="apiRevision">The API revision.</param>
    /// <param name="apiVersion">The API version.</param>
    /// <param name="isVersioned">Whether versioning is enabled.</param>
    /// <param name="subscriptionRequired">Whether subscription is required.</param>
    /// <param name="serviceUrl">The backend service URL.</param>
    /// <param name="operationCount">The number of operations.</param>
    /// <param name="isCurrent">The current revision flag.</param>
    /// <param name="gatewayUrl">The service gateway URL for constructing full API URL.</param>
    /// <returns>A new ApiManagementApiViewModel instance.</returns>
    public static ApiManagementApiViewModel FromApiDetails(
        string apiName,
        string serviceName,
        string resourceGroupName,
        string? displayName = null,
        string? description = null,
        string? path = null,
        string? apiType = null,
        List<string>? protocols = null,
        string? apiRevision = null,
        string? apiVersion = null,
        bool isVersioned = false,
        bool? subscriptionRequired = null,
        string? serviceUrl = null,
        int operationCount = 0,
        bool? isCurrent = null,
        string? gatewayUrl = null)
    {
        // Status and enablement are decided by FromApi, and the lines below only add detail
        // without changing StatusCode or Status.
        var viewModel = FromApi(apiName, serviceName, resourceGroupName, displayName, path, apiType, isCurrent);
        viewModel.Description = description;
        // A null protocol list is replaced with an empty list, so Protocols is never null on the
        // result, while ProtocolsDisplay stays null for both null and empty input.
        viewModel.Protocols = protocols ?? [];
        viewModel.ProtocolsDisplay = FormatProtocols(protocols);
        viewModel.ApiRevision = apiRevision;
        viewModel.ApiVersion = apiVersion;
        viewModel.IsVersioned = isVersioned;
        viewModel.SubscriptionRequired = subscriptionRequired;
        viewModel.ServiceUrl = serviceUrl;
        viewModel.OperationCount = operationCount;
        // The raw path is passed here, not Path after any change, so a leading slash is handled
        // only by FormatFullApiUrl.
        viewModel.FullApiUrl = FormatFullApiUrl(gatewayUrl, path);

        return viewModel;
    }

    /// <summary>
    /// Creates an empty view model with OK status.
    /// </summary>
    public static ApiManagementApiViewModel Empty() => new()
    {
        StatusCode = 0,
        Status = "OK",
        Protocols = []
    };

    /// <summary>
    /// Creates a view model indicating an error state.
    /// </summary>
    public static ApiManagementApiViewModel WithError(string apiName, string serviceName, string errorMessage)
    {
        // ResourceGroupName is not set on an error result because this overload does not take one.
        // Protocols is set to an empty list so callers can enumerate it without a null check.
        return new ApiManagementApiViewModel
        {
            ApiName = apiName,
            Name = apiName,
            ServiceName = serviceName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            IsEnabled = false,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.ApiManagement/service/apis",
            Protocols = []
        };
    }

    /// <summary>
    /// Creates a view model for an enabled API.
    /// </summary>
    public static ApiManagementApiViewModel Enabled(
        string apiName,
        string serviceName,
        string resourceGroupName,
        string? path = null,
        string apiType = "http")
    {
        // isCurrent is true, so this always gives StatusCode 0 and "Enabled"; apiType defaults to
        // "http", which is shown as "REST".
        return FromApi(apiName, serviceName, resourceGroupName, path: path, apiType: apiType, isCurrent: true);
    }

    /// <summary>
    /// Creates a view model for a disabled API.
    /// </summary>
    public static ApiManagementApiViewModel Disabled(string apiName, string serviceName, string resourceGroupName)
    {
        // isCurrent false is the only input that makes FromApi return the disabled state,
        // StatusCode 1.
        return FromApi(apiName, serviceName, resourceGroupName, isCurrent: false);
    }

    /// <summary>
    /// Creates a view model for a REST API.
    /// </summary>
    public static ApiManagementApiViewModel RestApi(
        string apiName,
        string serviceName,
        string resourceGroupName,
        string? path = null,
        int operationCount = 0)
    {
        // REST is stored as the type "http" with HTTPS only, so ProtocolsDisplay becomes "HTTPS".
        return FromApiDetails(
            apiName: apiName,
            serviceName: serviceName,
            resourceGroupName: resourceGroupName,
            path: path,
            apiType: "http",
            protocols: ["https"],
            operationCount: operationCount,
            isCurrent: true);
    }

    /// <summary>
    /// Creates a view model for a SOAP API.
    /// </summary>
    public static ApiManagementApiViewModel SoapApi(
        string apiName,
        string serviceName,
        string resourceGroupName,
        string? path = null,
        int operationCount = 0)
    {
        return FromApiDetails(
            apiName: apiName,
            serviceName: serviceName,
            resourceGroupName: resourceGroupName,
            path: path,
            apiType: "soap",
            protocols: ["https"],
            operationCount: operationCount,
            isCurrent: true);
    }

    /// <summary>
    /// Creates a view model for a WebSocket API.
    /// </summary>
    public static ApiManagementApiViewModel WebSocketApi(
        string apiName,
        string serviceName,
        string resourceGroupName,
        string? path = null)
    {
        // WebSocket APIs use "wss", shown as "WSS"; no operation count is taken, so it stays 0.
        return FromApiDetails(
            apiName: apiName,
            serviceName: serviceName,
            resourceGroupName: resourceGroupName,
            path: path,
            apiType: "websocket",
            protocols: ["wss"],
            isCurrent: true);
    }

    /// <summary>
    /// Creates a view model for a GraphQL API.
    /// </summary>
    public static ApiManagementApiViewModel GraphQLApi(
        string apiName,
        string serviceName,
        string resourceGroupName,
        string? path = null)
    {
        return FromApiDetails(
            apiName: apiName,
            serviceName: serviceName,
            resourceGroupName: resourceGroupName,
            path: path,
            apiType: "graphql",
            protocols: ["https"],
            isCurrent: true);
    }

    /// <summary>
    /// Formats an API type for display.
    /// </summary>
    private static string? FormatApiType(string? apiType)
    {
        // Null or empty input yields null rather than an empty label, so a caller can tell that no
        // type was given.
        if (string.IsNullOrEmpty(apiType))
            return null;

        // Matching is case-insensitive. Unknown types are returned in their original casing, not
        // uppercased; for example "custom" stays "custom".
        return apiType.ToUpperInvariant() switch
        {
            "HTTP" => "REST",
            "SOAP" => "SOAP",
            "WEBSOCKET" => "WebSocket",
            "GRAPHQL" => "GraphQL",
            _ => apiType
        };
    }

    /// <summary>
    /// Formats supported protocols for display.
    /// </summary>
    private static string? FormatProtocols(List<string>? protocols)
    {
        if (protocols == null || protocols.Count == 0)
            return null;

        // Each entry is uppercased and joined with commas, so ["http", "https"] becomes "HTTP,
        // HTTPS". A null element in the list would throw here.
        return string.Join(", ", protocols.Select(p => p.ToUpperInvariant()));
    }

    /// <summary>
    /// Constructs the full API URL from gateway URL and path.
    /// </summary>
    private static string? FormatFullApiUrl(string? gatewayUrl, string? path)
    {
        // With no gateway URL there is no absolute address to build, so the path alone is never
        // returned.
        if (string.IsNullOrEmpty(gatewayUrl))
            return null;

        // A null or empty path gives the bare gateway URL, with any trailing slash kept.
        if (string.IsNullOrEmpty(path))
            return gatewayUrl;

        // Ensure proper URL joining
        var baseUrl = gatewayUrl.TrimEnd('/');
        var apiPath = path.TrimStart('/');
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}", baseUrl, apiPath);
    }
}
