/*
 * One entry in the pager: a page link, an arrow, or an ellipsis marked with PageNumber -1 and
 * class "disabled".
 */
namespace Gallerel.Agent.IBM.Extensions;

public class PageViewModel
{
    public int PageNumber { get; set; }
    public string? DisplayName { get; set; }
    public string? ActiveClass { get; set; }
    public int NumberOfItems { get; set; }
    public string? Tab { get; set; }
}
