/*
 * JSON model of a namespace's provisioning state, metric id, status, endpoint, and created and
 * updated times.
 */
using System;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

#nullable disable
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;

public class NamespaceProperties
{
    [JsonProperty("provisioningState")]
    public string ProvisioningState { get; set; }

    [JsonProperty("metricId")]
    public string MetricId { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    /// <summary>
    /// Not nullable, so an absent timestamp leaves DateTime.MinValue.
    /// </summary>
    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }

    [JsonProperty("updatedAt")]
    public DateTime UpdatedAt { get; set; }

    [JsonProperty("serviceBusEndpoint")]
    public string ServiceBusEndpoint { get; set; }
}
