using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels
{
    /// <summary>
    /// The caller fills these values, because this class computes nothing. For example, 25 items at
    /// 10 per page give NumberOfPages 3, and ShowingNumberOfItems is 5 on page 3.
    /// </summary>
    public class PaginationViewModel
    {
        public PaginationViewModel()
        {
            // Pages starts empty, so NumberOfPages and Pages.Count agree only if the caller fills
            // both.
            this.Pages = new List<Page>();
        }

        /// <summary>
        /// Number of items per page
        /// </summary>
        /// <example>10</example>
        public int NumberOfItems { get; set; }

        /// <summary>
        /// Current page
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Total number of items available
        /// </summary>
        public int TotalNumberOfItemsAvailable { get; set; }

        /// <summary>
        /// Showing number of items on current page
        /// </summary>
        /// <example>10</example> 
        public int ShowingNumberOfItems { get; set; }

        /// <summary>
        /// Total number of pages
        /// </summary>
        /// <example>1</example> 
        public int NumberOfPages { get; set; }

        /// <summary>
        /// Pages available
        /// </summary>
        public List<Page> Pages { get; set; }
    }
}
