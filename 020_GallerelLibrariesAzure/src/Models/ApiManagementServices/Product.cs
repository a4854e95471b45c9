/*
 * Models an API Management product resource with approval, subscription requirements, a
 * subscription limit, state and terms.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class ProductContract : AzureResource
{
    [JsonProperty("properties")]
    public ProductProperties Properties { get; set; }
}

public class ProductProperties : BaseProperties
{
    [JsonProperty("approvalRequired")]
    public bool ApprovalRequired { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }

    [JsonProperty("subscriptionRequired")]
    public bool SubscriptionRequired { get; set; }

    /// <summary>
    /// NullValueHandling.Ignore skips a JSON null on read instead of failing to assign it to the
    /// int, so the value stays 0. An int is never null, so on write the value is always emitted.
    /// </summary>
    [JsonProperty("subscriptionsLimit", NullValueHandling=NullValueHandling.Ignore)]
    public int SubscriptionsLimit { get; set; }

    [JsonProperty("terms")]
    public string Terms { get; set; }
}
