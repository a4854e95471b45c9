/*
 * Builds the pager link list for a paged view. The list runs: a previous arrow, page 1, up to five
 * pages either side of the current page with ".." gaps where pages are skipped, the last page,
 * then a next arrow. The list is stored on the pagination object and also returned. Every entry
 * carries the item count and tab so its link can keep them.
 */
namespace Gallerel.Agent.IBM.Extensions;

public static class PageViewModelExtensions
{
    /// <summary>
    /// Example with page 8 of 20: dots 3 and end 13 yield « 1 .. 3 4 5 6 7 8 9 10 11 12 13 .. 20 »,
    /// with 8 active and both arrows enabled.
    /// </summary>
    public static List<PageViewModel> GeneratePages(this PaginationViewModel pagination, string tab = "")
    {
        int page = pagination.Page;
        int numberOfPages = pagination.NumberOfPages;
        int numberOfItems = pagination.NumberOfItems;
        
        // The arrows' PageNumber can be 0 or numberOfPages + 1; only ActiveClass "disabled" marks
        // them as unusable, so renderers must honour it.
        var result = new List<PageViewModel>
        {
            new() {
                // Navigation symbol to the previous page, disabled when on the first page.
                PageNumber = page - 1,
                DisplayName = "«",
                ActiveClass = page <= 1 ? "disabled" : string.Empty,
                NumberOfItems = numberOfItems,
                Tab = tab
            },
            new() {
                PageNumber = 1,
                DisplayName = "1",
                ActiveClass = page == 1 ? "active" : string.Empty,
                NumberOfItems = numberOfItems,
                Tab = tab
            }
        };

        // Define our start and end block ranges for pagination
        int dots = page - 5;
        // dots and end bound a window of five pages on each side of the current page.
        int end = page + 5;

        // A leading gap appears only when the window starts at page 3 or later. For dots = 3 the
        // ".." stands in for page 2 alone.
        if (dots > 2)
        {
            // PageNumber -1 marks an ellipsis entry that is not a real page.
            result.Add(new PageViewModel { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled", NumberOfItems = numberOfItems, Tab = tab });
        }

        // Make sure we don't have an invalid range
        if (dots <= 0)
        {
            // In this case page, we want to start at the beginning as we're close.
            for (int i = 2; i <= page; i++)
            {
                // For pages 1 to 5 the list runs continuously from 2 up to the current page, with
                // no gap.
                result.Add(new PageViewModel { 
                    PageNumber = i, 
                    DisplayName = $"{i}", 
                    ActiveClass = page == i ? "active" : string.Empty, 
                    NumberOfItems = numberOfItems, 
                    Tab = tab 
                });
            }
        }
        else
        {
            // dots = 1 would repeat page 1, which is already in the list, so the range starts at 2
            // instead.
            for (int i = dots == 1 ? 2 : dots; i <= page; i++)
            {
                // The last page is skipped here and added by the closing check, which keeps it
                // after any trailing "..".
                if (i != numberOfPages)
                {
                    result.Add(new PageViewModel { 
                        PageNumber = i, 
                        DisplayName = $"{i}",
                        ActiveClass = page == i ? "active" : string.Empty,
                        NumberOfItems = numberOfItems,
                        Tab = tab 
                    });
                }
            }
        }

        // On the last page there are no later pages to list.
        if (page != numberOfPages)
        {
            if (end >= numberOfPages)
            {
                // Stops before numberOfPages, which the closing check appends. For page 3 of 5
                // this adds only 4.
                for (int i = page + 1; i < numberOfPages; i++)
                {
                    result.Add(new PageViewModel { 
                        PageNumber = i, 
                        DisplayName = $"{i}",
                        ActiveClass = page == i ? "active" : string.Empty,
                        NumberOfItems = numberOfItems,
                        Tab = tab  
                    });
                }
            }
            else
            {
                // The window end falls before the last page, so pages up to end are listed and the
                // rest are covered by the gap.
                for (int i = page + 1; i <= end; i++)
                {
                    result.Add(new PageViewModel { 
                        PageNumber = i, 
                        DisplayName = $"{i}",
                        ActiveClass = page == i ? "active" : string.Empty,
                        NumberOfItems = numberOfItems,
                        Tab = tab 
                    });
                }
            }
        }

        // A trailing gap appears only when at least one page lies between end and the last page.
        // With end 13 of 20, pages 14 to 19 are hidden.
        if (end < numberOfPages - 1)
        {
            result.Add(new PageViewModel { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled", NumberOfItems = numberOfItems, Tab = tab });
        }

        // Page number beyond range as some might have many pages, add if missing. 
        if (numberOfPages > 1 && result.FirstOrDefault(p => p.PageNumber == numberOfPages) == null)
        {
            // Appended when the last page is not already present. A single page is skipped because
            // page 1 is already listed.
            result.Add(new PageViewModel {
                PageNumber = numberOfPages,
                DisplayName = $"{numberOfPages}",
                ActiveClass = page == numberOfPages ? "active" : string.Empty,
                NumberOfItems = numberOfItems,
                Tab = tab
            });
        }
        
        // For page 1 with 0 or 1 pages, both arrows end up disabled and the list reads « 1 ».
        result.Add(new PageViewModel
        {
            PageNumber = page + 1,
            DisplayName = "»",
            ActiveClass = page >= numberOfPages ? "disabled" : string.Empty,
            NumberOfItems = numberOfItems,
            Tab = tab 
        });

        // The caller's object receives the same list instance that is returned.
        pagination.Pages = result;
        return result;
    }
}
