namespace Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

/// <summary>
/// One entry in the pager: a page link, an arrow, or a gap marked with PageNumber -1.
/// </summary>
public class PageViewModel
{
	public int PageNumber { get; set; }
	public string? DisplayName { get; set; }
	public string? ActiveClass { get; set; }
}
