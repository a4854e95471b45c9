/*
 * Resource group resource: the expanded base fields, a nested properties object and a provisioning
 * state read from the top level of the JSON.
 */
namespace Gallerel.Libraries.Azure.Models.Subscriptions;

using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

/// <summary>
/// Represents an Azure resource group.
/// </summary>
public class ResourceGroup : AzureResourceExpanded
{
    [JsonProperty("properties")]
    public ResourceGroupProperties Properties { get; set; }

    [JsonProperty("provisioningState")]
    public string ProvisioningState { get; set; }
}
