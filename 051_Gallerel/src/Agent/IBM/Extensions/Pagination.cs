/*
 * Carries the total item count, the current page and the page size. The parameterless constructor
 * allows model binding, and the other sets all three values at once.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.IBM.Extensions;

public class Pagination
{
    public Pagination()
    { }

    public Pagination(long totalNumberOfItemsAvailable, int page, int numberOfItems)
    {
        // The total is a long, so counts beyond int range are accepted, while page and page size
        // stay int.
        this.TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
        this.Page = page;
        this.NumberOfItems = numberOfItems;
    }

    [Required]
    public long TotalNumberOfItemsAvailable { get; set; }

    [Required]
    public int Page { get; set; }

    [Required]
    public int NumberOfItems { get; set; }
}
