/*
 * The rights an authorization rule grants, as plain strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ServiceBus.AuthorizationRules;

public class AuthorizationRuleProperties
{
    [JsonProperty("rights")]
    public List<string> Rights { get; set; }
}
