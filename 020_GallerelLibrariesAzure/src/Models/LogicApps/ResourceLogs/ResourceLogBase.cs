namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

using System;

using Newtonsoft.Json;

/// <summary>
/// Resource Log Base POCO.
/// </summary>
public abstract class ResourceLogBase : IResourceLogBase
{
    /// <summary>
    /// Gets or sets the time.
    /// </summary>
    [JsonProperty("time")]
    public DateTime Time { get; set; }

    /// <inheritdoc/>
    [JsonProperty("resourceId")]
    public string ResourceId { get; set; }

    /// <inheritdoc/>
    [JsonProperty("category")]
    public string Category { get; set; }

    /// <inheritdoc/>
    [JsonProperty("level")]
    public string Level { get; set; }

    /// <inheritdoc/>
    [JsonProperty("location")]
    public string Location { get; set; }

    /// <inheritdoc/>
    [JsonProperty("operationName")]
    public string OperationName { get; set; }

    /// <inheritdoc/>
    public string Type { get; set; }
}
