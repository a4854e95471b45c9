namespace Gallerel.Libraries.Azure.Models.LogicApps.Common;

using Newtonsoft.Json;

/// <summary>
/// ContentHash POCO.
/// </summary>
public class ContentHash
{
    /// <summary>
    /// Gets or sets the algorithm.
    /// </summary>
    [JsonProperty("algorithm")]
    public string Algorithm { get; set; }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    [JsonProperty("value")]
    public string Value { get; set; }
}
