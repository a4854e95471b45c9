/*
 * Certificate model that Newtonsoft.Json fills from a resource body, with a computed resource
 * group name read from the resource Id.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.AppServices.Certificates;

public class Certificate : AzureResource
{
    [JsonProperty("properties")]
    public CertificateProperties Properties { get; set; }

    public string ResourceGroupName
    {
        get
        {
            // For an Id "/subscriptions/s1/resourceGroups/rg1/providers/...", splitting on '/'
            // gives "", "subscriptions", "s1", "resourceGroups", "rg1", so index 4 is "rg1"; the
            // Id needs at least five segments.
            if(!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Skip /subscriptions/{subscriptionId}/resourceGroups/   => get first value after "/resourceGroups/"
                return Id.Split('/')[4];
            }

            return null;
        }
    }
}
