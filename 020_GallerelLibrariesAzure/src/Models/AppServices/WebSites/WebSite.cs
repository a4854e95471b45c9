/*
 * Web site resource model that reads its subscription id and resource group from fixed segment
 * positions in the resource Id.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.AppServices.WebSites;

public class WebSite : AzureResource
{
    [JsonProperty("properties")]
    public WebSiteProperties Properties { get; set; }


    public string ResourceGroupName
    {
        get
        {
            // Index 4 follows "resourceGroups" in "/subscriptions/s1/resourceGroups/rg1/..."; a
            // null, blank or slash-free Id gives null.
            if(!string.IsNullOrWhiteSpace(this.Id) && Id.Contains("/"))
            {
                // Skip /subscriptions/{subscriptionId}/resourceGroups/   => get first value after "/resourceGroups/"
                return Id.Split('/')[4];
            }

            return null;
        }
    }

    public string SubscriptionId
    {
        get
        {
            // For "/subscriptions/s1/resourceGroups/rg1", index 2 is "s1". Unlike
            // ResourceGroupName, an Id without a slash is returned whole, not as null.
            if(!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Skip /subscriptions/   => get first value after "/subscriptions/"
                return Id.Split('/')[2];
            }

            return Id;
        }
    }
}
