using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters;

/// <summary>
///     System part
/// </summary>
public class SystemPart : SelectDirectorPart
{

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemPart" /> class.
    /// </summary>
    public SystemPart()
        : base("system")
    {
    }
}
