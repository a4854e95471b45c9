/*
 * Authorization rule resource: inherited Azure resource fields plus its rights.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.AuthorizationRules;

public class AuthorizationRule : AzureResource
{
    [JsonProperty("properties")]
    public AuthorizationRuleProperties Properties { get; set; }
}
