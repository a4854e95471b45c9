using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.EventHubs.Namespaces;

/// <summary>
/// POCO for Namespace properties
/// </summary>
/// <seealso cref="Gallerel.Libraries.Azure.Models.EventHubs.EventHubStatus" />
public class NamespaceProperties : EventHubStatus
{
    /// <summary>
    /// Gets or sets CreatedAt.
    /// </summary>
    [JsonProperty("createdAt")]
    public string CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets IsAutoInflateEnabled.
    /// </summary>
    [JsonProperty("isAutoInflateEnabled")]
    public bool IsAutoInflateEnabled { get; set; }

    /// <summary>
    /// Gets or sets KafkaEnabled.
    /// </summary>
    [JsonProperty("kafkaEnabled")]
    public bool KafkaEnabled { get; set; }

    /// <summary>
    /// Gets or sets MaximumThroughputUnits.
    /// </summary>
    [JsonProperty("maximumThroughputUnits")]
    public int MaximumThroughputUnits { get; set; }

    /// <summary>
    /// Gets or sets MetricId.
    /// </summary>
    [JsonProperty("metricId")]
    public string MetricId { get; set; }

    /// <summary>
    /// Gets or sets ProvisioningState.
    /// </summary>
    [JsonProperty("provisioningState")]
    public string ProvisioningState { get; set; }

    /// <summary>
    /// Gets or sets ServiceBusEndpoint.
    /// </summary>
    [JsonProperty("serviceBusEndpoint")]
    public string ServiceBusEndpoint { get; set; }

    /// <summary>
    /// Gets or sets UpdatedAt.
    /// </summary>
    [JsonProperty("updatedAt")]
    public string UpdatedAt { get; set; }
}
