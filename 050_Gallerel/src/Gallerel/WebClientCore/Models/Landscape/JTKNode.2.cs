using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Landscape;

/// <summary>
///     JTKNode
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Landscape.JTKBase" />
public class JTKNode : JTKBase
{
    /// <summary>
    /// Gets or sets the group.
    /// </summary>
    /// <value>
    /// The group.
    /// </value>
    [JsonProperty(PropertyName = "group")]
    public string Group { get; set; }

    /// <summary>
    /// Gets or sets the type of the display.
    /// </summary>
    /// <value>
    /// The type of the display.
    /// </value>
    [JsonProperty(PropertyName = "displayType")]
    public int? DisplayType { get; set; }
}
