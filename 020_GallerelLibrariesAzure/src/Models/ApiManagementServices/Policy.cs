/*
 * Wraps a list of policy resources under the JSON key value. Each policy holds its format and its
 * content as plain strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class Policies
{
    [JsonProperty("value")]
    public List<PolicyContract> Value { get; set; }
}

public class PolicyContract : AzureResource
{
    [JsonProperty("properties")]
    public PolicyProperties Properties { get; set; }
}

public class PolicyProperties
{
    [JsonProperty("format")]
    public string Format { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}
