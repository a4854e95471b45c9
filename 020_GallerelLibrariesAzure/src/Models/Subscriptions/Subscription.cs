/*
 * A subscription record mapped from lower-case JSON keys: its ids, tenant, display name, state,
 * nested policies, authorization source and managing tenants. It declares its own id fields
 * instead of inheriting a base resource type. Ids and state stay plain strings.
 */
namespace Gallerel.Libraries.Azure.Models.Subscriptions
{
    using System.Collections.Generic;

    using Gallerel.Libraries.Azure.Models.Base;

    using Newtonsoft.Json;

    /// <summary>
    /// Represents an Azure subscription.
    /// </summary>
    public class Subscription
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("subscriptionId")]
        public string SubscriptionId { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("subscriptionPolicies")]
        public SubscriptionPolicies SubscriptionPolicies { get; set; }

        [JsonProperty("authorizationSource")]
        public string AuthorizationSource { get; set; }

        /// <summary>
        /// Null rather than empty when the key is absent; each entry holds one tenant Guid.
        /// </summary>
        [JsonProperty("managedByTenants")]
        public List<ManagedByTenant> ManagedByTenants { get; set; }
    }
}
