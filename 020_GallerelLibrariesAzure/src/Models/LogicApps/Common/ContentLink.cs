namespace Gallerel.Libraries.Azure.Models.LogicApps.Common;


using Newtonsoft.Json;

/// <summary>
/// Content Link POCO.
/// </summary>
public class ContentLink
{
    /// <summary>
    /// Gets or sets the content.
    /// </summary>
    [JsonProperty("contentHash")]
    public ContentHash ContentHash { get; set; }

    /// <summary>
    /// Gets or sets the size of the content.
    /// </summary>
    [JsonProperty("contentSize")]
    public long ContentSize { get; set; }

    /// <summary>
    /// Gets or sets the content version.
    /// </summary>
    [JsonProperty("contentVersion")]
    public string ContentVersion { get; set; }

    /// <summary>
    /// Gets or sets the metadata.
    /// </summary>
    [JsonProperty("metadata")]
    public ContentLinkMetadata Metadata { get; set; }

    /// <summary>
    /// Gets or sets the URI.
    /// </summary>
    [JsonProperty("uri")]
    public string Uri { get; set; }
}

/// <summary>
/// Content Link Metadata POCO.
/// </summary>
public class ContentLinkMetadata
{
    /// <summary>
    /// Gets or sets the foreach items count.
    /// </summary>
    [JsonProperty("foreachItemsCount")]
    public int? ForeachItemsCount { get; set; }
}
