/*
 * Binds a JSON pairing of a tag and an API to public fields rather than properties, which
 * Newtonsoft.Json serializes through their JsonProperty attributes just the same. Api keeps
 * protocols, authentication settings and subscription key names as object. Their structured values
 * therefore arrive as JArray or JObject instances rather than as typed contracts.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class APITag
{
    [JsonProperty("tag")]
    public Tag Tag;

    [JsonProperty("api")]
    public Api Api;
}

public class Api
{
    [JsonProperty("id")]
    public string Id;

    [JsonProperty("name")]
    public string Name;

    [JsonProperty("apiRevision")]
    public string ApiRevision;

    [JsonProperty("description")]
    public string Description;

    [JsonProperty("subscriptionRequired")]
    public bool SubscriptionRequired;

    [JsonProperty("serviceUrl")]
    public string ServiceUrl;

    [JsonProperty("path")]
    public string Path;

    /// <summary>
    /// Typed as object, so a JSON array here deserializes to a JArray, not a list of strings.
    /// </summary>
    [JsonProperty("protocols")]
    public object Protocols;

    [JsonProperty("authenticationSettings")]
    public object AuthenticationSettings;

    [JsonProperty("subscriptionKeyParameterNames")]
    public object SubscriptionKeyParameterNames;
    
    [JsonProperty("isCurrent")]
    public bool IsCurrent;
}

public class Tag
{
    [JsonProperty("id")]
    public string Id;

    [JsonProperty("name")]
    public string Name;
}
