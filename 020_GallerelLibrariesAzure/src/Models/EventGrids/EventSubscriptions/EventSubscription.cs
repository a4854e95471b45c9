namespace Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions;

using Newtonsoft.Json;

using Gallerel.Libraries.Azure.Models.Base;

/// <summary>
/// Model that represents an Event Grid Event Subscription.
/// </summary>
/// <seealso cref="AzureResourceReference" />
public class EventSubscription : AzureResourceReference
{
    /// <summary>
    /// Gets or sets Properties.
    /// </summary>
    [JsonProperty("properties")]
    public EventSubscriptionProperties Properties { get; set; }

    /// <summary>
    /// Gets or sets the ResourceGroupName.
    /// </summary>
    public string ResourceGroupName
    {
        // The position follows the same layout as the topic Id. For
        // "/subscriptions/s/resourceGroups/g/...", index 4 is "g".
        get
        {
            // An Id that contains a slash but has fewer than five segments throws here.
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                return Id.Split('/')[4];
            }

            // A blank Id, or one without a slash, yields null rather than throwing.
            return null;
        }
    }
}
