namespace Gallerel.Libraries.Azure.Models.EventGrids.Topics;

using System;
using Newtonsoft.Json;

/// <summary>
/// POCO Class for <see cref="EventGridTopic.Properties"/>
/// </summary>
/// <seealso cref="EventGridStatus" />
public class EventGridTopicProperties : EventGridStatus
{
    /// <summary>
    /// Gets or sets the endpoint.
    /// </summary>
    [JsonProperty("endpoint")]
    public string Endpoint { get; set; }

    /// <summary>
    /// Gets or sets the input schema.
    /// </summary>
    [JsonProperty("inputSchema")]
    public string InputSchema { get; set; }

    /// <summary>
    /// Gets or sets the metric resource identifier.
    /// </summary>
    [JsonProperty("metricResourceId")]
    public Guid MetricResourceId { get; set; }

    /// <summary>
    /// Gets or sets the public network access.
    /// </summary>
    [JsonProperty("publicNetworkAccess")]
    public string PublicNetworkAccess { get; set; }
}

/// <summary>
/// Class for Event Grid Status.
/// </summary>
public class EventGridStatus
{
    /// <summary>
    /// Gets or sets the provisioning state.
    /// </summary>
    [JsonProperty("provisioningState")]
    public string ProvisioningState { get; set; }
}
