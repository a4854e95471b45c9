namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// Pagination view model.
/// </summary>
public class PaginationViewModel
{
	/// <summary>
	/// Gets or sets the total number of items available.
	/// </summary>
	public int TotalNumberOfItemsAvailable { get; set; }

	/// <summary>
	/// Gets or sets the number of items being displayed.
	/// </summary>
	public int ShowingNumberOfItems { get; set; }

	/// <summary>
	/// Gets or sets the current page number.
	/// </summary>
	public int Page { get; set; }

	/// <summary>
	/// Gets or sets the total number of pages.
	/// </summary>
	public int NumberOfPages { get; set; }

	/// <summary>
	/// Gets or sets the list of pagination page entries.
	/// </summary>
	public List<PaginationPage> Pages { get; set; } = [];

	/// <summary>
	/// Pagination view model constructor.
	/// </summary>
	/// <param name="totalNumberOfItems">Total number of items available.</param>
	/// <param name="page">Current page number.</param>
	/// <param name="numberOfItems">Number of items per page.</param>
	public PaginationViewModel(int totalNumberOfItems, int page, int numberOfItems)
	{
		TotalNumberOfItemsAvailable = totalNumberOfItems;
		Page = page;
		// The page count rounds up, so 25 items at 10 per page give 3 pages; a page size of zero
		// or less gives 0 pages and avoids dividing by zero.
		NumberOfPages = numberOfItems > 0 ? (int)Math.Ceiling((double)totalNumberOfItems / numberOfItems) : 0;
		// On the last page this counts only the remaining items, so 25 items at 10 per page on
		// page 3 show 5.
		ShowingNumberOfItems = Math.Min(numberOfItems, totalNumberOfItems - (page - 1) * numberOfItems);
		
		// A page past the end gives a negative remainder, which is clamped to 0.
		if (ShowingNumberOfItems < 0)
			ShowingNumberOfItems = 0;
	}

	/// <summary>
	/// Generates the list of pagination pages based on the total number of pages and the current page.
	/// </summary>
	public void GeneratePages()
	{
		Pages.Clear();

		int maxPagesToShow = 10;
		// The window tries to centre on the current page: page 12 starts at 7 and, with enough
		// pages, ends at 16.
		int startPage = Math.Max(1, Page - maxPagesToShow / 2);
		int endPage = Math.Min(NumberOfPages, startPage + maxPagesToShow - 1);

		// Adjust startPage if the range is shorter than maxPagesToShow
		if (endPage - startPage < maxPagesToShow - 1)
			startPage = Math.Max(1, endPage - maxPagesToShow + 1);

		// Add pages to the collection
		for (int i = startPage; i <= endPage; i++)
		{
			// Only the current page gets the "active" class; when NumberOfPages is 0 the loop adds
			// nothing.
			Pages.Add(new PaginationPage
			{
				PageNumber = i,
				DisplayName = i.ToString(),
				ActiveClass = i == Page ? "active" : ""
			});
		}
	}

}

/// <summary>
/// Represents a single page entry for pagination.
/// </summary>
public class PaginationPage
{
	/// <summary>
	/// Gets or sets the page number.
	/// </summary>
	public int PageNumber { get; set; }

	/// <summary>
	/// Gets or sets the display name for the page button.
	/// </summary>
	public string DisplayName { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the active class for CSS styling.
	/// </summary>
	public string ActiveClass { get; set; } = string.Empty;
}
