/*
 * Describes an Event Hubs namespace's status, SKU, throughput and network settings, with inherited
 * resource fields, and derives tier and capability flags on read.
 */
using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Data;

public class EventHubNamespaceModel : AzureResourceModel
{
    public string? Status { get; set; }
    public string? SkuTier { get; set; }
    public string? SkuName { get; set; }
    public int? SkuCapacity { get; set; }
    public bool? IsAutoInflateEnabled { get; set; }
    public int? MaximumThroughputUnits { get; set; }
    public bool? KafkaEnabled { get; set; }
    public bool? ZoneRedundant { get; set; }
    public string? ServiceBusEndpoint { get; set; }
    public int EventHubCount { get; set; }
    public int ConsumerGroupCount { get; set; }
    public int SchemaGroupCount { get; set; }
    public string? MinimumTlsVersion { get; set; }
    public string? PublicNetworkAccess { get; set; }
    public bool? DisableLocalAuth { get; set; }

    /// <summary>
    /// Reads Status, not the inherited ProvisioningState that the other models use for IsActive.
    /// </summary>
    public bool IsActive => string.Equals(Status, "Active", StringComparison.OrdinalIgnoreCase);
    public bool IsDisabled => string.Equals(Status, "Disabled", StringComparison.OrdinalIgnoreCase);
    public bool IsBasicTier => string.Equals(SkuTier, "Basic", StringComparison.OrdinalIgnoreCase);
    public bool IsStandardTier => string.Equals(SkuTier, "Standard", StringComparison.OrdinalIgnoreCase);
    public bool IsPremiumTier => string.Equals(SkuTier, "Premium", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// True for an explicit Kafka flag or for the Standard or Premium tier, so a Standard namespace
    /// with KafkaEnabled null still reports support.
    /// </summary>
    public bool SupportsKafka => KafkaEnabled == true || IsPremiumTier || IsStandardTier;
    public bool IsPrivateNetworkOnly => string.Equals(PublicNetworkAccess, "Disabled", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// With auto-inflate on, the ceiling is MaximumThroughputUnits, otherwise it is the SKU
    /// capacity. Example: capacity 2 with auto-inflate up to 10 gives 10, and auto-inflate with no
    /// maximum set gives null.
    /// </summary>
    public int? EffectiveMaxCapacity => IsAutoInflateEnabled == true ? MaximumThroughputUnits : SkuCapacity;
}
