/*
 * Service Bus topic resource: the inherited base fields plus its nested "properties" object.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Topics;

using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

public class Topic : AzureResource
{
    [JsonProperty("properties")]
    public TopicProperties Properties { get; set; }
}
