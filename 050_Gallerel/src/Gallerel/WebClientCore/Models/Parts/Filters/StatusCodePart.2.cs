using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters;

/// <summary>
///     Status code part
/// </summary>
public class StatusCodePart : SelectDirectorPart
{

    /// <summary>
    /// Initializes a new instance of the <see cref="StatusCodePart" /> class.
    /// </summary>
    public StatusCodePart()
        : base("statusCode")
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
