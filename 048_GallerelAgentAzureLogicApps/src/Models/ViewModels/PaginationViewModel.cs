/*
 * Adds derived page figures and the rendered page list to Pagination; GeneratePages fills Pages
 * using NumberOfPages and Page.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Model for Pagination of items in list of items.
/// </summary>
public class PaginationViewModel : Pagination
{
    /// <summary>
    /// PaginationViewModel
    /// </summary>
    public PaginationViewModel()
    {
        // Both constructors start Pages empty, so a view can enumerate it before GeneratePages
        // runs.
        Pages = [];
    }

    /// <summary>
    /// PaginationViewModel
    /// </summary>
    public PaginationViewModel(long totalNumberOfItemsAvailable, int page, int numberOfItems) : base(totalNumberOfItemsAvailable, page, numberOfItems)
    {
        Pages = [];
    }

    /// <summary>
    /// Gets the number of items being shown.
    /// </summary>
    /// <value>The number of items being shown.</value>
    public int ShowingNumberOfItems
    {
        get
        {
            // No items at all means nothing is shown, and a page past the last one also shows 0.
            if (TotalNumberOfItemsAvailable == 0)
            {
                return 0;
            }

            if (Page > NumberOfPages)
            {
                return 0;
            }

            if (Page < NumberOfPages)
            {
                return NumberOfItems;
            }
            else
            {
                // Last item is different
                int lastItem = NumberOfItems == 0 ? 0 : (int)TotalNumberOfItemsAvailable % NumberOfItems;

                if (lastItem == 0)
                {
                    return NumberOfItems;
                }
                else
                {
                    return lastItem;
                }
            }
        }
    }
    /// <summary>
    /// Gets the number of pages.
    /// </summary>
    /// <value>The number of pages.</value>
    public int NumberOfPages
    {
        get
        {
            // A page size of 0 would divide by zero in the next step, so it is counted as one
            // page.
            if (NumberOfItems == 0)
            {
                return 1;
            }

            // The ceiling rounds partial pages up, so 23 / 10 = 2.3 gives 3 pages. A total of 0
            // gives 0, which the next check turns into 1, so there is always at least one page.
            var input = Math.Ceiling((double)TotalNumberOfItemsAvailable / (double)NumberOfItems);

            if ((int)input == 0)
            {
                return 1;
            }
            
            return (int)input;
        }
    }

    /// <summary>
    /// Gets or sets the pages.
    /// </summary>
    public List<PageViewModel> Pages { get; set; }
}
