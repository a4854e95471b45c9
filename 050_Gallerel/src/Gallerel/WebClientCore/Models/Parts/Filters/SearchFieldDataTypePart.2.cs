using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters;

/// <summary>
///     Search Field data type part
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Parts.Filters.Base.SelectDirectorPart" />
public class SearchFieldDataTypePart : SelectDirectorPart
{

}
