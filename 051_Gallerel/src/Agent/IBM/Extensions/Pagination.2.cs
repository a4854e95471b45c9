namespace Gallerel.Agent.IBM.Extensions;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Initializes a new instance of the <see cref="Pagination"/> class.
/// </summary>
public class Pagination
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Pagination"/> class.
    /// </summary>
    public Pagination()
    {
        // DefaultConstructor
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Pagination"/> class.
    /// </summary>
    /// <param name="totalNumberOfItemsAvailable">The total number of items available.</param>
    /// <param name="page">The page.</param>
    /// <param name="numberOfItems">The number of items.</param>
    public Pagination(long totalNumberOfItemsAvailable, int page, int numberOfItems)
    {
        // Stored as given; no range checks are made, so zero or negative page sizes reach the
        // derived properties of subclasses.
        this.TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
        this.Page = page;
        this.NumberOfItems = numberOfItems;
    }

    /// <summary>
    /// Gets or sets the total number of items available. This number is used in the calculation of all associated properties for this class.
    /// </summary>
    [Required]
    public long TotalNumberOfItemsAvailable { get; set; }
    /// <summary>
    /// Gets or sets the current page.
    /// </summary>
    /// <value>
    /// The current page.
    /// </value>
    [Required]
    public int Page { get; set; }
    /// <summary>
    /// Gets or sets the number of items per page.
    /// </summary>
    /// <value>
    /// The number of items per page.
    /// </value>
    [Required]
    public int NumberOfItems { get; set; }
}

/// <summary>
/// Initializes a new instance of the <see cref="PaginationViewModel"/> class.
/// </summary>
public class PaginationViewModel : Pagination
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PaginationViewModel"/> class.
    /// </summary>
    public PaginationViewModel()
    {
        // Starts with an empty list so callers can add page entries without a null check.
        this.Pages = [];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PaginationViewModel"/> class.
    /// </summary>
    /// <param name="totalNumberOfItemsAvailable">The total number of items available.</param>
    /// <param name="page">The page.</param>
    /// <param name="numberOfItems">The number of items.</param>
    public PaginationViewModel(int totalNumberOfItemsAvailable, int page, int numberOfItems)
        : base(totalNumberOfItemsAvailable, page, numberOfItems)
    {
        this.Pages = [];
    }

    /// <summary>
    /// Gets the number of items currently showing. This value can be calculated from all other properties in this class.
    /// </summary>
    /// <value>
    /// The number of items showing.
    /// </value>
    public int ShowingNumberOfItems
    {
        get
        {
            // With nothing available no page shows any items, whatever Page and NumberOfItems
            // hold.
            if (this.TotalNumberOfItemsAvailable == 0)
            {
                return 0;
            }

            // A page past the last one shows nothing; NumberOfPages is never below 1, so page 2 of
            // an empty-size list lands here.
            if (this.Page > this.NumberOfPages)
            {
                return 0;
            }

            // Every page before the last is full, and a zero page size shows nothing.
            if (this.Page < this.NumberOfPages || this.NumberOfItems == 0)
            {
                return this.NumberOfItems;
            }

            // The total is cast to int before the modulo, so totals beyond int range give a wrong
            // remainder. Example: 25 items at 10 per page leaves 5 on page 3.
            int lastPageItems = (int)this.TotalNumberOfItemsAvailable % this.NumberOfItems;
            // A zero remainder means the last page is exactly full, e.g. 30 items at 10 per page
            // shows 10 on page 3.
            return lastPageItems == 0 ? this.NumberOfItems : lastPageItems;
        }
    }

    /// <summary>
    /// Gets the total number of pages available. This value can be computed from all other properties in this class.
    /// </summary>
    /// <value>
    /// The total number of pages.
    /// </value>
    public int NumberOfPages
    {
        get
        {
            // A page size of zero would divide by zero, so the whole list counts as one page.
            if (this.NumberOfItems == 0)
            {
                return 1;
            }

            // Division is done in double so the ceiling rounds partial pages up: 25 items at 10
            // per page gives 3.
            double pages = Math.Ceiling((double)this.TotalNumberOfItemsAvailable / this.NumberOfItems);

            int ceilingOfPages = (int)pages;
            // An empty list still reports one page, so page 1 stays valid.
            return ceilingOfPages == 0 ? 1 : ceilingOfPages;
        }
    }

    /// <summary>
    /// Gets or sets the pages.
    /// </summary>
    /// <value>
    /// The pages.
    /// </value>
    public List<PageViewModel> Pages { get; set; }
}
