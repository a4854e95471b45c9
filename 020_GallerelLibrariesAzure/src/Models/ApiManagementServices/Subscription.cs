/*
 * Models an API Management subscription resource. Its properties hold the owner, scope, state,
 * tracing flag, both access keys and lifecycle dates. SubscriptionKeysContract carries just the
 * primary and secondary key pair.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class SubscriptionContract : AzureResource
{
    [JsonProperty("properties")]
    public SubscriptionProperties Properties { get; set; }
}

public class SubscriptionProperties : BaseProperties
{
    /// <summary>
    /// False when the key is absent.
    /// </summary>
    [JsonProperty("allowTracing")]
    public bool AllowTracing { get; set; }

    /// <summary>
    /// The dates here are typed as strings rather than DateTime, so a JSON null simply leaves them
    /// null.
    /// </summary>
    [JsonProperty("createdDate")]
    public string CreatedDate { get; set; }

    [JsonProperty("endDate")]
    public string EndDate { get; set; }

    [JsonProperty("expirationDate")]
    public string ExpirationDate { get; set; }

    [JsonProperty("notificationDate")]
    public string NotificationDate { get; set; }

    [JsonProperty("ownerId")]
    public string OwnerId { get; set; }

    /// <summary>
    /// Holds the key value exactly as it appears in the JSON.
    /// </summary>
    [JsonProperty("primaryKey")]
    public string PrimaryKey { get; set; }

    [JsonProperty("scope")]
    public string Scope { get; set; }

    [JsonProperty("secondaryKey")]
    public string SecondaryKey { get; set; }

    [JsonProperty("startDate")]
    public string StartDate { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }

    [JsonProperty("stateComment")]
    public string StateComment { get; set; }
}

/// <summary>
/// Repeats only the two key fields from SubscriptionProperties under the same JSON names.
/// </summary>
public class SubscriptionKeysContract
{
	[JsonProperty("primaryKey")]
    public string PrimaryKey { get; set; }

	[JsonProperty("secondaryKey")]
    public string SecondaryKey { get; set; }
}
