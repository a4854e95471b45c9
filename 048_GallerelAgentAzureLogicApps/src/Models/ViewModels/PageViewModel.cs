/*
 * Builds the pager strip for a PaginationViewModel: a previous arrow, page 1, an optional gap, a
 * window of up to five pages on each side of the current page, another optional gap, the last page
 * and a next arrow. Each entry carries the page number to link to, its label and a CSS class that
 * is "active", "disabled" or empty, and gaps use page number -1. The result is both stored in
 * pagination.Pages and returned. It reads NumberOfPages, so the page, page size and total must be
 * set before the call.
 */
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Extension methods for PageViewModel
/// </summary>
public static class PageViewModelExtensions
{
    /// <summary>
    /// Generates the pages.
    /// </summary>
    /// <param name="pagination">The page count.</param>
    /// <returns>List{Gallerel.Agent.AzureLogicApps.Models.ViewModels.PageViewModel}.</returns>
    public static List<PageViewModel> GeneratePages(this PaginationViewModel pagination)
    {
        // Example with Page 10 of 20 pages: «(9), 1, .., 5 to 10 with 10 active, 11 to 15, .., 20,
        // »(11).
        var page = pagination.Page;
        var countPage = pagination.NumberOfPages;

        var list = new List<PageViewModel>
        {
            new()
            {
                // On the first page the previous arrow points to page 0; only the disabled class
                // keeps it from being used.
                PageNumber = page - 1,
                DisplayName = "«",
                ActiveClass = page <= 1 ? "disabled" : ""
            },
            new()
            {
                PageNumber = 1,
                DisplayName = "1",
                ActiveClass = page == 1 ? "active" : ""
            }
        };

        // Determine a range around current page
        int lowerIndex = page - 5;
        int higherIndex = page + 5;

        // A leading gap appears only when at least page 2 would be hidden, that is when the window
        // starts at page 3 or later.
        if (lowerIndex > 2)
        {
            list.Add(new PageViewModel
            {
                PageNumber = -1,
                DisplayName = "..",
                ActiveClass = "disabled"
            });
        }

        // If lowerIndex is <= 0, we need to handle it differently
        // depending on how small the offset is
        if (lowerIndex <= 0)
        {
            // we are quite close to the start
            for (var i = 2; i <= page; i++)
            {
                // Adds pages 2 up to the current one; the loop starts at 2 because page 1 was
                // added above. On a last page of 5 or less the current page is added here, so the
                // last-page check further down finds it already present.
                list.Add(new PageViewModel
                {
                    PageNumber = i,
                    DisplayName = i.ToString(),
                    ActiveClass = page == i ? "active" : ""
                });
            }
        }
        else
        {
            // A window starting at page 1 would repeat the fixed first entry, so it is moved to 2;
            // a start of 2 or more stays as is.
            var start = lowerIndex == 1 ? 2 : lowerIndex;

            for (var i = start; i <= page; i++)
            {
                // The last page is left out here because a later step always appends it. Example:
                // on page 20 of 20 this loop adds 15 to 19, and page 20 is added later as the
                // active entry.
                if (i == countPage)
                {
                    continue;
                }
                list.Add(new PageViewModel
                {
                    PageNumber = i,
                    DisplayName = i.ToString(),
                    ActiveClass = page == i ? "active" : ""
                });
            }
        }

        if (page != countPage)
        {
            // When the window reaches or passes the last page, the pages run only up to the one
            // before it, because the last page is appended separately.
            if (higherIndex >= countPage)
            {
                // we are closer to the end
                // so we add all the missing values
                for (var i = page + 1; i < countPage; i++)
                {
                    list.Add(new PageViewModel
                    {
                        PageNumber = i,
                        DisplayName = i.ToString(),
                        ActiveClass = page == i ? "active" : ""
                    });
                }
            }
            else
            {
                // we are not close to the end so we add the pages up to the upper bound of the range
                for (var i = page + 1; i <= higherIndex; i++)
                {
                    list.Add(new PageViewModel
                    {
                        PageNumber = i,
                        DisplayName = i.ToString(),
                        ActiveClass = page == i ? "active" : ""
                    });
                }
            }
        }

        // A trailing gap appears only when at least one page lies between the window end and the
        // last page. When higherIndex equals countPage - 1, the window touches the last page and
        // no gap is shown.
        if (higherIndex < countPage - 1)
        {
            list.Add(new PageViewModel
            {
                PageNumber = -1,
                DisplayName = "..",
                ActiveClass = "disabled"
            });
        }

        // Adds the last page unless an earlier step already did; a single-page list keeps only
        // page 1 between the arrows.
        if (countPage > 1 && list.FirstOrDefault(p => p.PageNumber == countPage) == null)
        {
            list.Add(new PageViewModel
            {
                PageNumber = countPage,
                DisplayName = countPage.ToString(),
                ActiveClass = page == countPage ? "active" : ""
            });
        }

        // The next arrow is disabled on or past the last page, where its page number exceeds the
        // page count.
        list.Add(new PageViewModel
        {
            PageNumber = page + 1,
            DisplayName = "»",
            ActiveClass = page >= countPage ? "disabled" : ""
        });

        pagination.Pages = list;

        return list;
    }
}

/// <summary>
/// Represents the state of a page in the UI
/// </summary>
public class PageViewModel
{
    /// <summary>
    /// Gets or sets the index of the page.
    /// </summary>
    public int PageNumber { get; set; }

    /// <summary>
    /// Gets or sets the display name of the page.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the active class.
    /// </summary>
    /// <value>The active class.</value>
    public string? ActiveClass { get; set; }
}
