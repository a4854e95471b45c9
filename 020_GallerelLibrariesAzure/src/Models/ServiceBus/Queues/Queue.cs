/*
 * Service Bus queue resource: the inherited base fields plus a nested "properties" object.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Queues;

using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

public class Queue : AzureResource
{
    [JsonProperty("properties")]
    public QueueProperties Properties { get; set; }
}
