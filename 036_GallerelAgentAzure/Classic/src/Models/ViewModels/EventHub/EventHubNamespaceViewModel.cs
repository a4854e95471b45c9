using System;
using System.Globalization;
using Gallerel.Agent.Azure.Models;

namespace Gallerel.Agent.Azure.Models.ViewModels.EventHub;

/// <summary>
/// View model for Azure Event Hub Namespace resources.
/// Inherits from BaseViewModel and provides properties specific to Event Hub Namespace monitoring and management.
/// </summary>
public class EventHubNamespaceViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the name of the Event Hub Namespace.
    /// This is identical to the Name property but provided for explicit Event Hub Namespace context.
    /// </summary>
    /// <example>gallerel-namespace</example>
    public string NamespaceName { get; set; }

    /// <summary>
    /// Gets or sets the provisioning state of the Event Hub Namespace.
    /// </summary>
    /// <example>Succeeded</example>
    public string ProvisioningState { get; set; }

    /// <summary>
    /// Gets or sets the pricing tier of the namespace.
    /// </summary>
    /// <example>Standard</example>
    public string SkuTier { get; set; }

    /// <summary>
    /// Gets or sets the SKU name of the namespace.
    /// </summary>
    /// <example>Standard</example>
    public string SkuName { get; set; }

    /// <summary>
    /// Gets or sets the throughput units or processing units capacity.
    /// </summary>
    /// <example>1</example>
    public int? SkuCapacity { get; set; }

    /// <summary>
    /// Gets or sets the formatted SKU display string.
    /// </summary>
    /// <example>Standard (1 TU)</example>
    public string SkuDisplay { get; set; }

    /// <summary>
    /// Gets or sets whether auto-inflate is enabled for the namespace.
    /// Only applicable for Standard tier.
    /// </summary>
    /// <example>false</example>
    public bool? IsAutoInflateEnabled { get; set; }

    /// <summary>
    /// Gets or sets the maximum throughput units when Auto-Inflate is enabled.
    /// </summary>
    /// <example>10</example>
    public int? MaximumThroughputUnits { get; set; }

    /// <summary>
    /// Gets or sets whether Kafka protocol is enabled for the namespace.
    /// </summary>
    /// <example>true</example>
    public bool? KafkaEnabled { get; set; }

    /// <summary>
    /// Gets or sets whether the namespace is zone redundant.
    /// Only applicable for Premium tier.
    /// </summary>
    /// <example>false</example>
    public bool? ZoneRedundant { get; set; }

    /// <summary>
    /// Gets or sets the service bus endpoint URL.
    /// </summary>
    /// <example>https://gallerel-namespace.servicebus.windows.net/</example>
    public string ServiceBusEndpoint { get; set; }

    /// <summary>
    /// Gets or sets the number of Event Hubs in the namespace.
    /// </summary>
    /// <example>5</example>
    public int EventHubCount { get; set; }

    /// <summary>
    /// Gets or sets the total number of consumer groups across all Event Hubs.
    /// </summary>
    /// <example>12</example>
    public int ConsumerGroupCount { get; set; }

    /// <summary>
    /// Gets or sets the number of schema groups in the namespace.
    /// </summary>
    /// <example>3</example>
    public int SchemaGroupCount { get; set; }

    /// <summary>
    /// Gets or sets the creation time in UTC.
    /// </summary>
    /// <example>2024-01-15T08:30:00Z</example>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the last updated time in UTC.
    /// </summary>
    /// <example>2024-06-01T12:00:00Z</example>
    public DateTimeOffset? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether the namespace is active and healthy.
    /// </summary>
    /// <example>true</example>
    public bool IsActive { get; set; }

    /// <summary>
    /// Gets or sets whether the namespace is degraded or has issues.
    /// </summary>
    /// <example>false</example>
    public bool IsDegraded { get; set; }

    /// <summary>
    /// Gets or sets the status code indicating namespace health.
    /// </summary>
    /// <remarks>
    /// Status Codes:
    /// 0 = Healthy/Active (namespace is running normally)
    /// 1 = Degraded (namespace has issues or limited functionality)
    /// 2 = Failed/Error (namespace is failed, disabled, or unable to accept events)
    /// </remarks>
    /// <example>0</example>
    public int StatusCode { get; set; }

    /// <summary>
    /// Creates an EventHubNamespaceViewModel from namespace properties.
    /// </summary>
    /// <param name="namespaceName">The namespace name</param>
    /// <param name="resourceGroupName">The resource group name</param>
    /// <param name="subscriptionId">The subscription ID</param>
    /// <param name="status">The namespace status</param>
    /// <param name="skuTier">The SKU tier</param>
    /// <param name="skuCapacity">The SKU capacity</param>
    /// <returns>An initialized EventHubNamespaceViewModel</returns>
    public static EventHubNamespaceViewModel FromNamespace(
        string namespaceName,
        string resourceGroupName,
        string subscriptionId = null,
        string status = null,
        string skuTier = null,
        int? skuCapacity = null)
    {
        // Status matching is ordinal and ignores case, so "active" and "ACTIVE" both count; a null
        // or empty status matches none of the lists and ends up as StatusCode 0 with IsActive
        // false.
        var isActive = string.Equals(status, "Active", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(status, "Succeeded", StringComparison.OrdinalIgnoreCase);
        // Creating and Updating count as degraded rather than healthy, so a namespace in the
        // middle of provisioning reports StatusCode 1 until it reaches Active or Succeeded.
        var isDegraded = string.Equals(status, "Degraded", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(status, "Creating", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(status, "Updating", StringComparison.OrdinalIgnoreCase);
        // Failure is checked separately from degradation, and the StatusCode expression below
        // tests it first, so a failed state always maps to 2.
        var isFailed = string.Equals(status, "Disabled", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(status, "Failed", StringComparison.OrdinalIgnoreCase);

        // The SKU display is worked out once here from tier and capacity; FromNamespaceDetails
        // does not recompute it, so a capacity set later on the object leaves SkuDisplay stale.
        var skuDisplay = FormatSkuDisplay(skuTier, skuCapacity);

        // Status holds the raw input string, which may be null, while ProvisioningState is never
        // set by this factory.
        return new EventHubNamespaceViewModel
        {
            NamespaceName = namespaceName,
            Name = namespaceName,
            ResourceGroupName = resourceGroupName,
            SubscriptionId = subscriptionId,
            Status = status,
            SkuTier = skuTier,
            SkuCapacity = skuCapacity,
            SkuDisplay = skuDisplay,
            IsActive = isActive,
            IsDegraded = isDegraded,
            StatusCode = isFailed ? 2 : (isDegraded ? 1 : 0),
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.EventHub/namespaces"
        };
    }

    /// <summary>
    /// Creates an EventHubNamespaceViewModel with detailed namespace information.
    /// </summary>
    public static EventHubNamespaceViewModel FromNamespaceDetails(
        string namespaceName,
        string resourceGroupName,
        string subscriptionId = null,
        string status = null,
        string skuTier = null,
        string skuName = null,
        int? skuCapacity = null,
        bool? isAutoInflateEnabled = null,
        int? maximumThroughputUnits = null,
        bool? kafkaEnabled = null,
        bool? zoneRedundant = null,
        string serviceBusEndpoint = null,
        int eventHubCount = 0,
        int consumerGroupCount = 0,
        int schemaGroupCount = 0,
        DateTimeOffset? createdAtUtc = null,
        DateTimeOffset? updatedAtUtc = null)
    {
        // The base factory runs first so the status flags, StatusCode and SkuDisplay come from the
        // same tier and capacity that the detail fields describe.
        var viewModel = FromNamespace(namespaceName, resourceGroupName, subscriptionId, status, skuTier, skuCapacity);
        // The detail fields below are copied as given, and none of them feeds back into StatusCode
        // or SkuDisplay.
        viewModel.SkuName = skuName;
        viewModel.IsAutoInflateEnabled = isAutoInflateEnabled;
        viewModel.MaximumThroughputUnits = maximumThroughputUnits;
        viewModel.KafkaEnabled = kafkaEnabled;
        viewModel.ZoneRedundant = zoneRedundant;
        viewModel.ServiceBusEndpoint = serviceBusEndpoint;
        viewModel.EventHubCount = eventHubCount;
        viewModel.ConsumerGroupCount = consumerGroupCount;
        viewModel.SchemaGroupCount = schemaGroupCount;
        viewModel.CreatedAtUtc = createdAtUtc;
        viewModel.UpdatedAtUtc = updatedAtUtc;

        return viewModel;
    }

    /// <summary>
    /// Creates an empty view model for loading state.
    /// </summary>
    public static EventHubNamespaceViewModel Empty()
    {
        // The loading placeholder reports StatusCode 0 and Status "OK", so a consumer that reads
        // only the code cannot tell it from a healthy namespace; IsActive stays false.
        return new EventHubNamespaceViewModel
        {
            StatusCode = 0,
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error view model with the specified error message.
    /// </summary>
    public static EventHubNamespaceViewModel WithError(string namespaceName, string errorMessage)
    {
        // An error result is always StatusCode 2 with both health flags false, whatever state the
        // namespace was last known to be in.
        return new EventHubNamespaceViewModel
        {
            NamespaceName = namespaceName,
            Name = namespaceName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            IsActive = false,
            IsDegraded = false,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.EventHub/namespaces"
        };
    }

    /// <summary>
    /// Creates an active namespace view model.
    /// </summary>
    public static EventHubNamespaceViewModel Active(
        string namespaceName,
        string resourceGroupName,
        string skuTier = "Standard",
        int? skuCapacity = 1)
    {
        // "Active" passes through the same matching as live data, which gives IsActive true and
        // StatusCode 0.
        return FromNamespace(namespaceName, resourceGroupName, null, "Active", skuTier, skuCapacity);
    }

    /// <summary>
    /// Creates a disabled namespace view model.
    /// </summary>
    public static EventHubNamespaceViewModel Disabled(string namespaceName, string resourceGroupName)
    {
        // "Disabled" is one of the failed states, so this yields StatusCode 2.
        return FromNamespace(namespaceName, resourceGroupName, null, "Disabled");
    }

    /// <summary>
    /// Creates a creating/updating namespace view model.
    /// </summary>
    public static EventHubNamespaceViewModel Creating(string namespaceName, string resourceGroupName)
    {
        // "Creating" is one of the degraded states, so this yields StatusCode 1.
        return FromNamespace(namespaceName, resourceGroupName, null, "Creating");
    }

    /// <summary>
    /// Builds the tier label, adding the capacity and its unit only when the capacity is positive.
    /// </summary>
    private static string FormatSkuDisplay(string skuTier, int? skuCapacity)
    {
        // With no tier there is nothing to label, so the display is null even when a capacity is
        // given.
        if (string.IsNullOrEmpty(skuTier))
        {
            return null;
        }

        // A missing, zero or negative capacity shows the bare tier, such as "Standard", rather
        // than "Standard (0 TU)".
        if (!skuCapacity.HasValue || skuCapacity.Value <= 0)
        {
            return skuTier;
        }

        // Only the Premium tier, compared ignoring case, is counted in PU; every other tier is
        // shown in TU. For example, Premium with 2 gives "Premium (2 PU)", and Standard with 1
        // gives "Standard (1 TU)".
        var unit = string.Equals(skuTier, "Premium", StringComparison.OrdinalIgnoreCase) ? "PU" : "TU";
        // The invariant culture keeps the number free of locale-specific digit formatting.
        return string.Format(CultureInfo.InvariantCulture, "{0} ({1} {2})", skuTier, skuCapacity.Value, unit);
    }
}
