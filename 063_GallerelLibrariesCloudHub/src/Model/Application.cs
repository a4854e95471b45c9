/*
 * A deployed application's JSON description, with nested runtime version and server type objects.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class Application
{
    [JsonProperty("versionId")]
    public string? VersionId { get; set; }

    [JsonProperty("domain")]
    public string? Domain { get; set; }

    [JsonProperty("fullDomain")]
    public string? FullDomain { get; set; }

    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("fileName")]
    public string? FileName { get; set; }

    [JsonProperty("muleVersion")]
    public MuleVersion? MuleVersion { get; set; }

    /// <summary>
    /// Bound to the capitalised "Server" key; Newtonsoft's case-insensitive reading also matches
    /// "server".
    /// </summary>
    [JsonProperty("Server")]
    public string? Server { get; set; }

    [JsonProperty("serverType")]
    public ServerType? ServerType { get; set; }
}
