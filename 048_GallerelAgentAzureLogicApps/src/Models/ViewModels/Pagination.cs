/*
 * Carries the three inputs of paging: the total item count, the current page and the items per
 * page, each marked [Required] for model validation; PaginationViewModel derives its page figures
 * from them.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Pagination object
/// </summary>
public class Pagination
{
    /// <summary>
    /// Pagination object
    /// </summary>
    public Pagination() { }

    /// <summary>
    /// Pagination object
    /// </summary>
    public Pagination(long totalNumberOfItemsAvailable, int page, int numberOfItems)
    {
        // The values are stored as given with no range checks, so a zero or negative page or page
        // size passes through unchanged.
        TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
        Page = page;
        NumberOfItems = numberOfItems;
    }

    /// <summary>
    /// Gets or sets the total number of items available.
    /// </summary>
    /// <value>The total number of items available.</value>
    [Required]
    public long TotalNumberOfItemsAvailable { get; set; }

    /// <summary>
    /// Gets or sets the page.
    /// </summary>
    /// <value>The page.</value>
    [Required]
    public int Page { get; set; }

    /// <summary>
    /// Gets or sets the number of items.
    /// </summary>
    /// <value>The number of items.</value>
    [Required]
    public int NumberOfItems { get; set; }
}
