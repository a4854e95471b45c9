/*
 * Function key resource whose properties are only a name and a value.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.AppServices.Functions;

public class FunctionKey : AzureResource
{
    [JsonProperty("properties")]
    public NameValue Properties { get; set; }
}

/// <summary>
/// A separate type from the NameValue in the WebSites namespace, though both have the same two
/// fields.
/// </summary>
public class NameValue
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}
