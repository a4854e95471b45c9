/*
 * A tenant record built on the base resource fields. It adds a Guid id, a country code, names,
 * domains, a category and a type.
 */
namespace Gallerel.Libraries.Azure.Models.Tenants
{
    using System;
    using System.Collections.Generic;

    using Gallerel.Libraries.Azure.Models.Base;

    using Newtonsoft.Json;

    /// <summary>
    /// Represents an Azure tenant.
    /// </summary>
    public class Tenant : AzureResource
    {
        /// <summary>
        /// Bound into a Guid, so a value that is not a valid Guid makes deserialization fail.
        /// </summary>
        [JsonProperty("tenantId")]
        public Guid TenantId { get; set; }

        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Mapped to the capitalised key "Domains". Newtonsoft.Json falls back to case-insensitive
        /// matching, so "domains" binds too.
        /// </summary>
        [JsonProperty("Domains")]
        public List<string> Domains { get; set; }

        [JsonProperty("tenantCategory")]
        public string TenantCategory { get; set; }

        [JsonProperty("defaultDomain")]
        public string DefaultDomain { get; set; }

        [JsonProperty("tenantType")]
        public string TenantType { get; set; }
    }
}
