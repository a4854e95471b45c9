/*
 * Service Bus namespace resource: inherited fields, its properties and its SKU, with nullable
 * annotations turned off.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

#nullable disable
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;

public class Namespace : AzureResource
{
    [JsonProperty("properties")]
    public NamespaceProperties Properties { get; set; }

    [JsonProperty("sku")]
    public SKU SKU { get; set; }
}
