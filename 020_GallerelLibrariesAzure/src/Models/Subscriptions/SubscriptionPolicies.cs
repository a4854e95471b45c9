/*
 * Subscription policy values nested under "subscriptionPolicies", each bound as a plain string.
 */
namespace Gallerel.Libraries.Azure.Models.Subscriptions
{
    using Gallerel.Libraries.Azure.Models.Base;

    using Newtonsoft.Json;

    /// <summary>
    /// Represents the policies associated with an Azure subscription.
    /// </summary>
    public class SubscriptionPolicies
    {
        [JsonProperty("locationPlacementId")]
        public string LocationPlacementId { get; set; }

        [JsonProperty("quotaId")]
        public string QuotaId { get; set; }

        /// <summary>
        /// A string, not an enum, so any value the service sends is kept as it is.
        /// </summary>
        [JsonProperty("spendingLimit")]
        public string SpendingLimit { get; set; }
    }
}
