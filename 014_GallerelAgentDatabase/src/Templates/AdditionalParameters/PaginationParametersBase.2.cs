/*
 * Paging and tab inputs for a view. Page, StartPeekFrom and Tab carry [FromQuery], while
 * NumberOfItems does not and defaults to 25.
 */
using Microsoft.AspNetCore.Mvc;
namespace Gallerel.Agent.Database.Templates.AdditionalParameters;

public class PaginationParametersBase
{
    public int NumberOfItems { get; set; } = 25;

    [FromQuery]
    public int Page { get; set; } = 1;

    [FromQuery]
    public long StartPeekFrom { get; set; } = 1;

    [FromQuery]
    public string Tab { get; set; } = string.Empty;
}
