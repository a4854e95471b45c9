namespace Gallerel.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies
{
    using Newtonsoft.Json;

    /// <summary>
    /// Connection strings and keys here are secret values, so keep them out of logs.
    /// </summary>
    public class ServiceBusPolicy
    {
        /// <summary>
        /// Gets or sets the alias primary connection string.
        /// </summary>
        [JsonProperty("aliasPrimaryConnectionString")]
        public string AliasPrimaryConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the alias secondary connection string.
        /// </summary>
        [JsonProperty("aliasSecondaryConnectionString")]
        public string AliasSecondaryConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the key name.
        /// </summary>
        [JsonProperty("keyName")]
        public string KeyName { get; set; }

        /// <summary>
        /// Gets or sets the primary connection string.
        /// </summary>
        [JsonProperty("primaryConnectionString")]
        public string PrimaryConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the primary key.
        /// </summary>
        [JsonProperty("primaryKey")]
        public string primaryKey { get; set; }

        /// <summary>
        /// Gets or sets the secondary connection string.
        /// </summary>
        [JsonProperty("secondaryConnectionString")]
        public string SecondaryConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the secondary key.
        /// </summary>
        [JsonProperty("secondaryKey")]
        public string SecondaryKey { get; set; }
    }
}
