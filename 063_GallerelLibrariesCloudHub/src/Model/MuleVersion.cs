/*
 * Wraps the runtime version string under the JSON key "version".
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class MuleVersion
{
    [JsonProperty("version")]
    public string? Version { get; set; }
}
