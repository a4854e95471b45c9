using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Parts.Base;

/// <summary>
///     Base class for parts
/// </summary>
public class BasePart
{

    /// <summary>
    /// Gets or sets the name of the ng model.
    /// </summary>
    /// <value>
    /// The name of the ng model.
    /// </value>
    public string NgModel { get; set; }

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>
    /// The display name.
    /// </value>
    public string DisplayName { get; set; }
}
