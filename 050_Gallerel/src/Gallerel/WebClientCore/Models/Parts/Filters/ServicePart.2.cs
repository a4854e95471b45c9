using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters;

/// <summary>
///     Service part
/// </summary>
public class ServicePart : SelectDirectorPart
{

    /// <summary>
    /// Initializes a new instance of the <see cref="ServicePart" /> class.
    /// </summary>
    public ServicePart()
        : base("service")
    {
    }

    /// <summary>
    ///     Gets or sets the icon that shows in the select input as default (if Model is empty)
    /// </summary>
    /// <value>
    ///     The icon helper.
    /// </value>
    public string IconHelper { get; set; }
}
