/*
 * Key name plus primary and secondary connection strings and keys for an authorization rule, as
 * returned in JSON; these values are secret credentials.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.AuthorizationRules;

public class AccessKeys
{
    [JsonProperty("keyName")]
    public string KeyName { get; set; }

    [JsonProperty("primaryConnectionString")]
    public string PrimaryConnectionString { get; set; }

    [JsonProperty("primaryKey")]
    public string PrimaryKey { get; set; }

    [JsonProperty("secondaryConnectionString")]
    public string SecondaryConnectionString { get; set; }

    [JsonProperty("secondaryKey")]
    public string SecondaryKey { get; set; }
}
