namespace Gallerel.Libraries.Azure.Models.EventGrids.Topics;

using Newtonsoft.Json;

using Gallerel.Libraries.Azure.Models.Base;

/// <summary>
/// Model that represents an Event Grid Topic.
/// </summary>
/// <seealso cref="AzureResource" />
public class EventGridTopic : AzureResource
{
    /// <summary>
    /// Gets or sets Properties.
    /// </summary>
    [JsonProperty("properties")]
    public EventGridTopicProperties Properties { get; set; }

    /// <summary>
    /// Gets or sets the ResourceGroupName.
    /// </summary>
    public string ResourceGroupName
    {
        // The leading slash yields an empty segment 0. For
        // "/subscriptions/s/resourceGroups/g/...", index 4 is "g".
        get
        {
            // An Id that contains a slash but has fewer than five segments throws here.
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                return Id.Split('/')[4];
            }

            // A blank Id, or one without a slash, has no resource group and yields null.
            return null;
        }
    }
}
