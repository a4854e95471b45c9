/*
 * Builds the pagination bar for a Mustache page: a back arrow, page 1, a window of up to five
 * pages on each side of the current page, ".." where pages are skipped, the last page and a
 * forward arrow. The list is stored on the pagination model and also returned.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Libraries.Common.Mustache;

public static class PageViewModelExtensions
{
	/// <summary>
	/// Skapa en lista med stödsidor, "sliding window".
	/// </summary>
	public static List<PageViewModel> GeneratePages(this PaginationViewModel pagination)
	{
		// Localize for faster access.
		var currentPage = pagination.Page;
		var numberOfPages = pagination.NumberOfPages;

		// Default Navigation Page and BACK («) button.
		List<PageViewModel> viewModelPages = new()
			{
				new PageViewModel { PageNumber = currentPage - 1, DisplayName = "«", ActiveClass = currentPage <= 1 ? "disabled" : "" },
				new PageViewModel { PageNumber = 1, DisplayName = "1", ActiveClass = currentPage == 1 ? "active" : "" }
			};

		// Calc back and forwards
		var back = currentPage - 5;
		// Example: page 10 of 30 gives back 5 and forward 15, so the bar reads «, 1, .., 5 to 15,
		// .., 30, ».
		var forward = currentPage + 5;

		if (back > 2)
		{
			// PageNumber -1 marks a non-clickable ellipsis entry.
			viewModelPages.Add(new PageViewModel { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });
		}

		if (back <= 0)
		{
			for (var i = 2; i <= currentPage; i++)
			{
				viewModelPages.Add(new PageViewModel { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
			}
		}
		else
		{
			// Starting at 2 when back is 1 keeps page 1 from appearing twice.
			for (var i = back == 1 ? 2 : back; i <= currentPage; i++)
			{
				if (i == numberOfPages)
				{
					continue;
				}

				viewModelPages.Add(new PageViewModel { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
			}
		}

		if (currentPage != numberOfPages)
		{
			if (forward >= numberOfPages)
			{
				// Stops before the last page, which the final check adds.
				for (var i = currentPage + 1; i < numberOfPages; i++)
				{
					viewModelPages.Add(new PageViewModel { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
				}
			}
			else
			{
				for (var i = currentPage + 1; i <= forward; i++)
				{
					viewModelPages.Add(new PageViewModel { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
				}
			}
		}

		//NumberOfPages View model to Pages
		if (forward < numberOfPages - 1)
		{
			viewModelPages.Add(new PageViewModel { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });
		}

		// Page 1 is already present, and the lookup stops the last page repeating when the
		// backward loop reached it, e.g. page 3 of 3.
		if (numberOfPages > 1 && viewModelPages.FirstOrDefault(p => p.PageNumber == numberOfPages) == null)
		{
			viewModelPages.Add(new PageViewModel { PageNumber = numberOfPages, DisplayName = numberOfPages.ToString(), ActiveClass = currentPage == numberOfPages ? "active" : "" });
		}

		// On the last page this number passes the page count, so the entry is disabled.
		viewModelPages.Add(new PageViewModel { PageNumber = currentPage + 1, DisplayName = "»", ActiveClass = currentPage >= numberOfPages ? "disabled" : "" });

		pagination.Pages = viewModelPages;

		return viewModelPages;
	}
}
