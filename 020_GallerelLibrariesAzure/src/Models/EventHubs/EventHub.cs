using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.EventHubs;

/// <summary>
/// Model that represents an Event Hub.
/// </summary>
public class EventHub : AzureResource
{
    /// <summary>
    /// Gets or sets Properties.
    /// </summary>
    [JsonProperty("properties")]
    public EventHubProperties Properties { get; set; }

    /// <summary>
    /// Gets or sets NamespaceName.
    /// </summary>
    public string NamespaceName
    {
        // The Id is split on '/', so a leading slash yields an empty first segment. For
        // "/subscriptions/s/resourceGroups/g/providers/p/namespaces/n/eventhubs/h", index 8 is
        // "n".
        get
        {
            // An Id that contains a slash but has fewer than nine segments throws here. An Id with
            // no slash falls back to Name.
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                return Id.Split('/')[8];

            return Name;
        }
    }
}
