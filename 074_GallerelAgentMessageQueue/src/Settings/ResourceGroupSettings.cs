/*
 * An Azure resource group entry for Service Bus monitoring; only Enabled, Name and Description are
 * serialized.
 */
using System.Text.Json.Serialization;

using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies;

namespace Gallerel.Agent.MessageQueue.Settings;

public class ResourceGroupSettings
{
    public ResourceGroupSettings()
    {
        ServiceBusPolicies = new List<ServiceBusPolicy>();
        Enabled = true;
    }

    public bool Enabled { get; set; }

    public string Name { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// Namespaces and policies are JsonIgnore'd, so they hold runtime data only and are lost on a
    /// save and reload.
    /// </summary>
    [JsonIgnore] public List<Namespace> Namespaces { get; set; } = new();

    [JsonIgnore] public List<ServiceBusPolicy> ServiceBusPolicies { get; set; }
}
