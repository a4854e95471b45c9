namespace Gallerel.Libraries.Azure.Models.Base;

/// <summary>
/// Minimum identity shared by all resources: id, name and type.
/// </summary>
public interface IAzureResourceReference
{
    /// <summary>
    /// Gets or sets resource ID.
    /// </summary>
    string Id { get; set; }

    /// <summary>
    /// Gets or sets resource name.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets resource type.
    /// </summary>
    string Type { get; set; }
}

/// <summary>
/// Adds location and tags to the basic reference.
/// </summary>
public interface IAzureResource: IAzureResourceReference
{
    /// <summary>
    /// Gets or sets resource location.
    /// </summary>
    string Location { get; set; }

    /// <summary>
    /// Gets or sets resource tags.
    /// </summary>
    Dictionary<string, string> Tags { get; set; }
}
