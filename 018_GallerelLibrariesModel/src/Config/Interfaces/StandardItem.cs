using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;


namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Represents a base type for configuration items that provides standard properties such as name, description, web site, and tags.
/// </summary>
/// <remarks>StandardItem serves as an abstract foundation for creating specific configuration objects that need to display or manage common metadata. This class is typically used as a parent for more specialized configuration types, enabling consistent property handling and tag support across the application.</remarks>
public abstract class StandardItem : ConfigActiveDeletedItem, IStandardItem, ITaggable
{
    /// <summary>
    /// Gets or sets the name of the item.
    /// </summary>
    /// <remarks>The maximum length for the name is 256 characters. This property is required and must not be null or empty.</remarks>
    [Required]
    [global::System.ComponentModel.DataAnnotations.StringLength(256)]
    public virtual string Name { get; set; }

    /// <summary>
    /// Gets or sets a description that provides additional details about the item.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the URL of the web site associated with this entity.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Web Site")]
    [global::System.ComponentModel.DataAnnotations.StringLength(1024)]
    public string WebSite { get; set; }

    /// <summary>
    /// Gets or sets a list of tags associated with the item.
    /// </summary>
    public global::System.Collections.Generic.List<Tag> Tags { get; set; }
}
