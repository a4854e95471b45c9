using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

/// <summary>
/// Paging state of a list view; GeneratePages fills Pages from Page and NumberOfPages.
/// </summary>
public class PaginationViewModel
{
	public PaginationViewModel()
	{ }

	public PaginationViewModel(long totalNumberOfItemsAvailable, int page, int numberOfItems)
	{
		TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
		Page = page;
		NumberOfItems = numberOfItems;
	}

	public long TotalNumberOfItemsAvailable { get; set; }

	public int Page { get; set; }

	/// <summary>
	/// Items per page.
	/// </summary>
	public int NumberOfItems { get; set; }

	/// <summary>
	/// Partial pages round up; never below 1, and a page size of 0 counts as one page.
	/// </summary>
	public int NumberOfPages => NumberOfItems == 0 ? 1 : Math.Max(1, (int)Math.Ceiling((double)TotalNumberOfItemsAvailable / NumberOfItems));

	public List<PageViewModel> Pages { get; set; } = [];

	/// <summary>
	/// How many items the current page shows.
	/// </summary>
	public int ShowingNumberOfItems { get; set; }
}
