namespace Gallerel.Libraries.Azure.Models.Subscriptions
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    /// Represents a manager tenant.
    /// </summary>
    public class ManagedByTenant
    {
        /// <summary>
        /// Parsed as a Guid, unlike Subscription.TenantId, which is a string.
        /// </summary>
        [JsonProperty("tenantId")]
        public Guid TenantId { get; set; }
    }
}
