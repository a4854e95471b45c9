namespace Gallerel.Agent.Azure.Models.ViewModels.ApiManagement;

/// <summary>
/// Represents the aggregated status of an Azure API Management service.
/// </summary>
/// <remarks>
/// This view model is used by the API Management status dashboard to display
/// a single aggregated status indicator that reflects the overall health
/// of the service, including its APIs and operations.
/// </remarks>
public class ApiManagementServiceViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the API Management service name.
    /// </summary>
    public string? ServiceName { get; set; }

    /// <summary>
    /// Gets or sets the provisioning state of the service.
    /// </summary>
    /// <remarks>
    /// Possible values: Succeeded, Creating, Updating, Deleting, Failed
    /// </remarks>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// Gets or sets the state of the service.
    /// </summary>
    /// <remarks>
    /// Possible values: Active, Suspended, Failed, Stopped
    /// </remarks>
    public string? State { get; set; }

    /// <summary>
    /// Gets or sets the SKU tier of the service.
    /// </summary>
    /// <remarks>
    /// Possible values: Developer, Basic, BasicV2, Standard, StandardV2, Premium, PremiumV2
    /// </remarks>
    public string? SkuTier { get; set; }

    /// <summary>
    /// Gets or sets the SKU capacity (number of units).
    /// </summary>
    public int? SkuCapacity { get; set; }

    /// <summary>
    /// Gets or sets the SKU display string.
    /// </summary>
    public string? SkuDisplay { get; set; }

    /// <summary>
    /// Gets or sets the gateway URL for the service.
    /// </summary>
    public string? GatewayUrl { get; set; }

    /// <summary>
    /// Gets or sets the developer portal URL.
    /// </summary>
    public string? DeveloperPortalUrl { get; set; }

    /// <summary>
    /// Gets or sets the management API URL.
    /// </summary>
    public string? ManagementApiUrl { get; set; }

    /// <summary>
    /// Gets or sets the virtual network type.
    /// </summary>
    public string? VirtualNetworkType { get; set; }

    /// <summary>
    /// Gets or sets the count of APIs in the service.
    /// </summary>
    public int ApiCount { get; set; }

    /// <summary>
    /// Gets or sets the count of products in the service.
    /// </summary>
    public int ProductCount { get; set; }

    /// <summary>
    /// Gets or sets the count of subscriptions in the service.
    /// </summary>
    public int SubscriptionCount { get; set; }

    /// <summary>
    /// Gets or sets the count of users in the service.
    /// </summary>
    public int UserCount { get; set; }

    /// <summary>
    /// Gets or sets the count of named values in the service.
    /// </summary>
    public int NamedValueCount { get; set; }

    /// <summary>
    /// Gets or sets the count of backends in the service.
    /// </summary>
    public int BackendCount { get; set; }

    /// <summary>
    /// Gets or sets the count of certificates in the service.
    /// </summary>
    public int CertificateCount { get; set; }

    /// <summary>
    /// Gets or sets the creation timestamp in UTC.
    /// </summary>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether the service is active.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// Gets or sets whether the service is suspended.
    /// </summary>
    public bool IsSuspended { get; set; }

    /// <summary>
    /// Gets or sets a numeric status code.
    /// </summary>
    /// <remarks>
    /// Values:
    /// - 0 = OK (Active and healthy)
    /// - 1 = WARNING (Suspended)
    /// - 2 = ERROR (Failed or stopped)
    /// </remarks>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets a human-readable resource summary.
    /// </summary>
    public string? ResourceSummary { get; set; }

    /// <summary>
    /// Creates a view model from basic service information.
    /// </summary>
    /// <param name="serviceName">The service name.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="subscriptionId">The Azure subscription ID.</param>
    /// <param name="state">The service state.</param>
    /// <param name="skuTier">The SKU tier.</param>
    /// <param name="skuCapacity">The SKU capacity.</param>
    /// <returns>A new ApiManagementServiceViewModel instance.</returns>
    public static ApiManagementServiceViewModel FromService(
        string serviceName,
        string resourceGroupName,
        string? subscriptionId = null,
        string? state = null,
        string? skuTier = null,
        int? skuCapacity = null)
    {
        // "Succeeded" is a provisioning value, not a service state, but it is accepted as active
        // so that a provisioning state passed in as state still counts as healthy.
        var isActive = string.Equals(state, "Active", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(state, "Succeeded", StringComparison.OrdinalIgnoreCase);
        var isSuspended = string.Equals(state, "Suspended", StringComparison.OrdinalIgnoreCase);
        // Failed and Stopped both map to error. All other states, including Creating, Updating,
        // null or unknown ones, end up as StatusCode 0 even though IsActive is false.
        var isFailed = string.Equals(state, "Failed", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(state, "Stopped", StringComparison.OrdinalIgnoreCase);

        var skuDisplay = FormatSkuDisplay(skuTier, skuCapacity);

        // Status stores the raw state string and not "OK" or "Error", so it can be null.
        // StatusCode checks failure first, then suspension.
        return new ApiManagementServiceViewModel
        {
            ServiceName = serviceName,
            Name = serviceName,
            ResourceGroupName = resourceGroupName,
            SubscriptionId = subscriptionId,
            Status = state,
            State = state,
            SkuTier = skuTier,
            SkuCapacity = skuCapacity,
            SkuDisplay = skuDisplay,
            IsActive = isActive,
            IsSuspended = isSuspended,
            StatusCode = isFailed ? 2 : isSuspended ? 1 : 0,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.ApiManagement/service"
        };
    }

    /// <summary>
    /// Creates a view model with detailed service information.
    /// </summary>
    /// <param name="serviceName">The service name.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="subscriptionId">The Azure subscription ID.</param>
    /// <param name="state">The service state.</param>
    /// <param name="provisioningState">The provisioning state.</param>
    /// <param name="skuTier">The SKU tier.</param>
    /// <param name="skuCapacity">The SKU capacity.</param>
    /// <param name="gatewayUrl">The gateway URL.</param>
    /// <param name="developerPortalUrl">The developer portal URL.</param>
    /// <param name="managementApiUrl">The management API URL.</param>
    /// <param name="virtualNetworkType">The virtual network type.</param>
    /// <param name="apiCount">Number of APIs.</param>
    /// <param name="productCount">Number of products.</param>
    /// <param name="subscriptionCount">Number of subscriptions.</param>
    /// <param name="userCount">Number of users.</param>
    /// <param name="namedValueCount">Number of named values.</param>
    /// <param name="backendCount">Number of backends.</param>
    /// <param name="certificateCount">Number of certificates.</param>
    /// <param name="createdAtUtc">Creation timestamp.</param>
    /// <returns>A new ApiManagementServiceViewModel instance.</returns>
    public static ApiManagementServiceViewModel FromServiceDetails(
        string serviceName,
        string resourceGroupName,
        string? subscriptionId = null,
        string? state = null,
        string? provisioningState = null,
        string? skuTier = null,
        int? skuCapacity = null,
        string? gatewayUrl = null,
        string? developerPortalUrl = null,
        string? managementApiUrl = null,
        string? virtualNetworkType = null,
        int apiCount = 0,
        int productCount = 0,
        int subscriptionCount = 0,
        int userCount = 0,
        int namedValueCount = 0,
        int backendCount = 0,
        int certificateCount = 0,
        DateTimeOffset? createdAtUtc = null)
    {
        // Status and flags come only from state; provisioningState is stored but does not affect
        // StatusCode.
        var viewModel = FromService(serviceName, resourceGroupName, subscriptionId, state, skuTier, skuCapacity);
        viewModel.ProvisioningState = provisioningState;
        viewModel.GatewayUrl = gatewayUrl;
        viewModel.DeveloperPortalUrl = developerPortalUrl;
        viewModel.ManagementApiUrl = managementApiUrl;
        viewModel.VirtualNetworkType = virtualNetworkType;
        viewModel.ApiCount = apiCount;
        viewModel.ProductCount = productCount;
        viewModel.SubscriptionCount = subscriptionCount;
        viewModel.UserCount = userCount;
        viewModel.NamedValueCount = namedValueCount;
        viewModel.BackendCount = backendCount;
        viewModel.CertificateCount = certificateCount;
        viewModel.CreatedAtUtc = createdAtUtc;
        // The summary uses only three of the counts. With all defaults it reads "0 APIs, 0
        // Products, 0 Subscriptions" and does not switch to singular.
        viewModel.ResourceSummary = FormatResourceSummary(apiCount, productCount, subscriptionCount);

        return viewModel;
    }

    /// <summary>
    /// Creates an empty view model with OK status.
    /// </summary>
    public static ApiManagementServiceViewModel Empty() => new()
    {
        StatusCode = 0,
        Status = "OK"
    };

    /// <summary>
    /// Creates a view model indicating an error state.
    /// </summary>
    public static ApiManagementServiceViewModel WithError(string serviceName, string errorMessage)
    {
        return new ApiManagementServiceViewModel
        {
            ServiceName = serviceName,
            Name = serviceName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            IsActive = false,
            IsSuspended = false,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.ApiManagement/service"
        };
    }

    /// <summary>
    /// Creates a view model for an active service.
    /// </summary>
    public static ApiManagementServiceViewModel Active(
        string serviceName,
        string resourceGroupName,
        string skuTier = "Developer",
        int? skuCapacity = 1)
    {
        // The Developer tier with capacity 1 gives SkuDisplay "Developer (1 unit)".
        return FromService(serviceName, resourceGroupName, state: "Active", skuTier: skuTier, skuCapacity: skuCapacity);
    }

    /// <summary>
    /// Creates a view model for a suspended service.
    /// </summary>
    public static ApiManagementServiceViewModel Suspended(string serviceName, string resourceGroupName)
    {
        // This gives StatusCode 1 with IsSuspended true and IsActive false.
        return FromService(serviceName, resourceGroupName, state: "Suspended");
    }

    /// <summary>
    /// Creates a view model for a service being created/deployed.
    /// </summary>
    public static ApiManagementServiceViewModel Creating(string serviceName, string resourceGroupName)
    {
        // "Creating" is not one of the mapped states, so this returns StatusCode 0 with IsActive
        // false. ProvisioningState is set afterward because FromService does not take it.
        var viewModel = FromService(serviceName, resourceGroupName, state: "Creating");
        viewModel.ProvisioningState = "Creating";
        return viewModel;
    }

    /// <summary>
    /// Formats the SKU display string.
    /// </summary>
    private static string? FormatSkuDisplay(string? skuTier, int? skuCapacity)
    {
        if (string.IsNullOrEmpty(skuTier))
            return null;

        // A missing, zero or negative capacity is not shown, leaving just the tier name.
        if (skuCapacity == null || skuCapacity <= 0)
            return skuTier;

        // Only a capacity of exactly 1 uses the singular, so "Premium" with 2 becomes "Premium (2
        // units)". Invariant culture keeps the number format the same whatever the locale.
        var unit = skuCapacity == 1 ? "unit" : "units";
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1} {2})", skuTier, skuCapacity.Value, unit);
    }

    /// <summary>
    /// Formats a resource summary string.
    /// </summary>
    private static string FormatResourceSummary(int apiCount, int productCount, int subscriptionCount)
    {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} APIs, {1} Products, {2} Subscriptions", apiCount, productCount, subscriptionCount);
    }
}
