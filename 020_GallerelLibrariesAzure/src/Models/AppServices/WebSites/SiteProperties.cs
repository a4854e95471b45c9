/*
 * Site-level metadata, a name/value property list and app settings, with a NameValue type local to
 * this namespace.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.AppServices.WebSites;

public class SiteProperties
{
    [JsonProperty("metadata")]
    public string Metadata { get; set; }

    [JsonProperty("properties")]
    public List<NameValue> Properties { get; set; }

    /// <summary>
    /// Holds a string here, not the AppSettings resource type, so a JSON object under this key
    /// would not bind to it.
    /// </summary>
    [JsonProperty("appSettings")]
    public string AppSettings { get; set; }
}

public class NameValue
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}
