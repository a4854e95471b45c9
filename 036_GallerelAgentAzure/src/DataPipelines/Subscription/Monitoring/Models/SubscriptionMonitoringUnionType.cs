namespace Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.Models;

/// <summary>
/// Represents monitoring data for an Azure subscription and its resource groups.
/// </summary>
public class SubscriptionMonitoringUnionType
{
    /// <summary>
    /// Indicates whether the initial data collection is complete.
    /// When true, signals to consumers that all initial data has been collected.
    /// </summary>
    public bool InitialCollectionComplete { get; set; } = false;

    /// <summary>
    /// List of Azure subscriptions being monitored.
    /// </summary>
    public List<SubscriptionData> Subscriptions { get; set; } = [];

    /// <summary>
    /// List of resource groups within the subscriptions.
    /// </summary>
    public List<ResourceGroupData> ResourceGroups { get; set; } = [];
}

/// <summary>
/// Represents monitoring data for an Azure subscription.
/// </summary>
public class SubscriptionData
{
    /// <summary>
    /// The Azure subscription ID.
    /// </summary>
    public required string SubscriptionId { get; set; }

    /// <summary>
    /// The display name of the subscription.
    /// </summary>
    public string? SubscriptionName { get; set; }

    /// <summary>
    /// The display name configured in the consumer's agent settings for this subscription.
    /// Used as the Gallerel application name to identify the Azure environment.
    /// </summary>
    public string? SettingsDisplayName { get; set; }

    /// <summary>
    /// The tenant ID the subscription belongs to.
    /// </summary>
    public string? TenantId { get; set; }

    /// <summary>
    /// The state of the subscription (e.g., "Enabled", "Disabled", "Warned", "PastDue", "Deleted").
    /// </summary>
    public string? State { get; set; }

    /// <summary>
    /// The spending limit state (e.g., "On", "Off", "CurrentPeriodOff").
    /// </summary>
    public string? SpendingLimit { get; set; }

    /// <summary>
    /// The authorization source (e.g., "RoleBased", "Bypassed", "Direct").
    /// </summary>
    public string? AuthorizationSource { get; set; }

    /// <summary>
    /// Indicates if the data collection encountered an exception.
    /// When true, the monitoring process itself failed (not the resource state).
    /// </summary>
    public bool HasException { get; set; }

    /// <summary>
    /// Exception message if <see cref="HasException"/> is true.
    /// </summary>
    public string? ExceptionMessage { get; set; }

    /// <summary>
    /// When true, this data item represents a resource deletion event.
    /// The corresponding Resource will be removed from Gallerel.
    /// </summary>
    public bool Delete { get; set; } = false;

    /// <summary>
    /// Timestamp when the data was collected (UTC).
    /// </summary>
    public DateTimeOffset CollectedAtUtc { get; set; } = DateTimeOffset.UtcNow;
}

/// <summary>
/// Represents monitoring data for an Azure resource group.
/// </summary>
public class ResourceGroupData
{
    /// <summary>
    /// The name of the resource group.
    /// </summary>
    public required string ResourceGroupName { get; set; }

    /// <summary>
    /// The subscription ID this resource group belongs to.
    /// </summary>
    public required string SubscriptionId { get; set; }

    /// <summary>
    /// The display name of the subscription this resource group belongs to.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// Indicates whether the resource group exists.
    /// </summary>
    public bool Exists { get; set; }

    /// <summary>
    /// The provisioning state of the resource group (e.g., "Succeeded", "Creating", "Failed").
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// The Azure region where the resource group is located.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// The ID of the Azure resource that manages this resource group (if any).
    /// </summary>
    public string? ManagedBy { get; set; }

    /// <summary>
    /// Indicates if the data collection encountered an exception.
    /// When true, the monitoring process itself failed (not the resource state).
    /// </summary>
    public bool HasException { get; set; }

    /// <summary>
    /// Exception message if <see cref="HasException"/> is true.
    /// </summary>
    public string? ExceptionMessage { get; set; }

    /// <summary>
    /// The client ID of the SPN used for monitoring.
    /// Used for correlation in log search for permission failures.
    /// </summary>
    public string? ClientId { get; set; }

    /// <summary>
    /// When true, this data item represents a resource deletion event.
    /// The corresponding Resource will be removed from Gallerel.
    /// </summary>
    public bool Delete { get; set; } = false;

    /// <summary>
    /// Timestamp when the data was collected (UTC).
    /// </summary>
    public DateTimeOffset CollectedAtUtc { get; set; } = DateTimeOffset.UtcNow;
}
