namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;

/// <summary>
///     Collected data for an Azure API Management service.
/// </summary>
public class ApiManagementServiceData
{
    /// <summary>
    ///     When true, the subscription owning this resource was unchecked in the admin UI and the resource
    ///     should be removed from Gallerel. No other fields are populated in this case.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    ///     The service name.
    /// </summary>
    public required string ServiceName { get; set; }

    /// <summary>
    ///     The resource group name.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    ///     The subscription id.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    ///     The subscription display name.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    ///     The Azure resource id.
    /// </summary>
    public string? ResourceId { get; set; }

    /// <summary>
    ///     The Azure region.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    ///     Provisioning state (e.g. "Succeeded", "Updating", "Failed").
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    ///     State of the service (e.g. "Online", "Offline").
    /// </summary>
    public string? State { get; set; }

    /// <summary>
    ///     SKU tier (e.g. "Developer", "Basic", "Standard", "Premium").
    /// </summary>
    public string? SkuTier { get; set; }

    /// <summary>
    ///     SKU capacity / scale units.
    /// </summary>
    public int? SkuCapacity { get; set; }

    /// <summary>
    ///     Gateway URL.
    /// </summary>
    public string? GatewayUrl { get; set; }

    /// <summary>
    ///     Developer portal URL.
    /// </summary>
    public string? PortalUrl { get; set; }

    /// <summary>
    ///     Management API URL.
    /// </summary>
    public string? ManagementApiUrl { get; set; }

    /// <summary>
    ///     Virtual Network type ("None", "External", "Internal").
    /// </summary>
    public string? VirtualNetworkType { get; set; }

    /// <summary>
    ///     Number of APIs exposed through this service.
    /// </summary>
    public int ApiCount { get; set; }

    /// <summary>
    ///     Number of products defined in this service.
    /// </summary>
    public int ProductCount { get; set; }

    /// <summary>
    ///     Number of subscriptions (API consumers) to this service.
    /// </summary>
    public int SubscriptionCount { get; set; }

    /// <summary>
    ///     Number of users registered in this service.
    /// </summary>
    public int UserCount { get; set; }

    /// <summary>
    ///     Number of named values (configuration settings) defined.
    /// </summary>
    public int NamedValueCount { get; set; }

    /// <summary>
    ///     Number of backends configured.
    /// </summary>
    public int BackendCount { get; set; }

    /// <summary>
    ///     Number of TLS certificates uploaded.
    /// </summary>
    public int CertificateCount { get; set; }

    /// <summary>
    ///     Resource creation timestamp (UTC).
    /// </summary>
    public DateTimeOffset? CreatedAtUtc { get; set; }
}
