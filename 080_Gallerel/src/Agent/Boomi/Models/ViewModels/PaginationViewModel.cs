namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// Represents pagination information for monitoring views.
/// </summary>
public class PaginationViewModel
{
    public int TotalNumberOfItemsAvailable { get; set; }
    public int ShowingNumberOfItems { get; set; }
    public int Page { get; set; }
    public int NumberOfPages { get; set; }
    public List<PageItem> Pages { get; set; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="PaginationViewModel"/> class.
    /// </summary>
    public PaginationViewModel()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PaginationViewModel"/> class.
    /// </summary>
    /// <param name="totalItems">Total number of items available</param>
    /// <param name="currentPage">Current page number</param>
    /// <param name="itemsPerPage">Number of items per page</param>
    public PaginationViewModel(int totalItems, int currentPage, int itemsPerPage)
    {
        // itemsPerPage must be nonzero: zero makes the division give infinity or NaN, and the cast
        // to int then yields an unusable page count. Example: 23 items, 10 per page, page 3 gives
        // 3 pages showing min(10, 23 - 20) = 3.
        TotalNumberOfItemsAvailable = totalItems;
        Page = currentPage;
        NumberOfPages = (int)Math.Ceiling((double)totalItems / itemsPerPage);
        // A page beyond the last makes this negative, and zero items gives 0 pages and 0 shown.
        ShowingNumberOfItems = Math.Min(itemsPerPage, totalItems - ((currentPage - 1) * itemsPerPage));
        
        GeneratePages();
    }

    /// <summary>
    /// Generates pagination pages with navigation links
    /// </summary>
    public void GeneratePages()
    {
        // Rebuilds the list from scratch, so calling this again after changing Page or
        // NumberOfPages leaves no stale entries.
        Pages = new List<PageItem>();
        
        // Add First page
        if (Page > 1)
        {
            Pages.Add(new PageItem { PageNumber = 1, DisplayName = "First", ActiveClass = "" });
        }
        
        // Add Previous page
        if (Page > 1)
        {
            Pages.Add(new PageItem { PageNumber = Page - 1, DisplayName = "Prev", ActiveClass = "" });
        }
        
        // Add page numbers (show up to 5 pages around current page)
        int startPage = Math.Max(1, Page - 2);
        // The window is at most five numbers and is clipped at both ends. Example: page 2 of 3
        // gives 1..3; page 7 of 10 gives 5..9. With 0 pages the loop adds nothing.
        int endPage = Math.Min(NumberOfPages, Page + 2);
        
        for (int i = startPage; i <= endPage; i++)
        {
            Pages.Add(new PageItem 
            { 
                PageNumber = i, 
                DisplayName = i.ToString(), 
                ActiveClass = i == Page ? "active" : "" 
            });
        }
        
        // Add Next page
        if (Page < NumberOfPages)
        {
            // Next and Last appear only when a later page exists, matching First and Prev, which
            // appear only after page 1.
            Pages.Add(new PageItem { PageNumber = Page + 1, DisplayName = "Next", ActiveClass = "" });
        }
        
        // Add Last page
        if (Page < NumberOfPages)
        {
            Pages.Add(new PageItem { PageNumber = NumberOfPages, DisplayName = "Last", ActiveClass = "" });
        }
    }
}

/// <summary>
/// Represents a single page item in pagination
/// </summary>
public class PageItem
{
    public int PageNumber { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string ActiveClass { get; set; } = string.Empty;
}
