/*
 * Pairs an Event Grid subscription's properties with a resource group name taken from the fifth
 * slash-separated segment of the inherited Id. The name is null when the Id is blank or has no
 * slash.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.EventGrids.Topics
{
    public class EventSubscription : Base.AzureResourceReference
    {
        [JsonProperty("properties")]
        public EventSubscriptionProperties Properties { get; set; }

        public string ResourceGroupName
        {
            get
            {
                // Sample:  /subscriptions/[subscriptionId]/resourceGroups/[resourceGroupName]/providers/Microsoft.Storage/storageAccounts/[storageAccountName]

                if (!string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/"))
                {
                    return this.Id.Split('/')[4];
                }
                return null;
            }
        }
    }
}
