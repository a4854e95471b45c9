/*
 * Computes paging metadata for a list response: Build derives the page count from the item total
 * and page size, and BuildPages turns it into ordered link entries. The entries run from a
 * previous arrow, through the first page, up to ten pages on each side of the current one and the
 * last page, to a next arrow, with ".." placeholders marking skipped ranges.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Services.Actions;

internal static class ActionPaginationHelper
{
    private const int PageWindow = 10;

    public static object Build(int totalItems, int page, int pageSize, int showingItems)
    {
        // A non-positive page size yields zero pages instead of dividing by zero; for example, 95
        // items at 10 per page gives 10 pages.
        int totalPages = pageSize > 0 ? (int)Math.Ceiling((double)totalItems / pageSize) : 0;
        return new
        {
            totalItems,
            showingItems,
            page,
            totalPages,
            pages = BuildPages(page, totalPages)
        };
    }

    public static List<object> BuildPages(int currentPage, int totalPages)
    {
        List<object> paginationItems =
        [
            new { Page = currentPage - 1, DisplayValue = "\u00AB", LinkStatus = currentPage <= 1 ? "disabled" : string.Empty }
        ];

        paginationItems.Add(new { Page = 1, DisplayValue = "1", LinkStatus = currentPage == 1 ? "active" : string.Empty });

        int offset = currentPage - PageWindow;
        int offsetFromBack = currentPage + PageWindow;

        if (offset > 2)
        {
            paginationItems.Add(new { Page = -1, DisplayValue = "..", LinkStatus = "disabled" });
        }

        // Example: page 15 of 30 gives offset 5, so pages 5 to 15 follow the gap, then 16 to 25,
        // another gap and 30.
        int startPoint = offset <= 2 ? 2 : offset;
        for (int index = startPoint; index <= currentPage; index++)
        {
            // The last page is skipped here because it gets its own entry below.
            if (index > 1 && index != totalPages)
            {
                paginationItems.Add(new { Page = index, DisplayValue = index.ToString(), LinkStatus = index == currentPage ? "active" : string.Empty });
            }
        }

        if (currentPage != totalPages)
        {
            // Capping at totalPages - 1 likewise leaves the last page to that separate entry.
            int endPoint = offsetFromBack >= totalPages ? totalPages - 1 : offsetFromBack;
            for (int index = currentPage + 1; index <= endPoint; index++)
            {
                paginationItems.Add(new { Page = index, DisplayValue = index.ToString(), LinkStatus = string.Empty });
            }
        }

        if (offsetFromBack < totalPages - 1)
        {
            paginationItems.Add(new { Page = -1, DisplayValue = "..", LinkStatus = "disabled" });
        }

        // Page 1 is already in the list, so a single-page result gets no duplicate.
        if (totalPages > 1)
        {
            paginationItems.Add(new { Page = totalPages, DisplayValue = totalPages.ToString(), LinkStatus = currentPage == totalPages ? "active" : string.Empty });
        }

        paginationItems.Add(new { Page = currentPage + 1, DisplayValue = "\u00BB", LinkStatus = currentPage >= totalPages || totalPages == 0 ? "disabled" : string.Empty });

        return paginationItems;
    }
}
