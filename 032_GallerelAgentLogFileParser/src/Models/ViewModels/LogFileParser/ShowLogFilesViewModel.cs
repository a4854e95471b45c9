using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    /// <summary>
    /// Page model listing the files of one rule, with paging and a sort order shown as a caret
    /// icon.
    /// </summary>
    public class ShowLogFilesViewModel : ClearModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ShowLogFilesViewModel()
        {
            // Starts non-null so templates can read Pagination and Files at once; the setters can
            // still replace them.
            Pagination = new PaginationViewModel();
            Files = new List<ShowLogFilesRowViewModel>();
        }

        /// <summary>
        /// Name of the Item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of the Item.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Files in the folder.
        /// </summary>
        public List<ShowLogFilesRowViewModel> Files { get; set; }

        /// <summary>
        /// Data for the pagination.
        /// </summary>
        public PaginationViewModel Pagination { get; set; }

        /// <summary>
        /// Sort direction for the folders.
        /// </summary>
        public Order Sort { get; set; }

        /// <summary>
        /// Type of option.
        /// </summary>
        public string CategoryType { get; set; }

        /// <summary>
        /// Order Icon.
        /// </summary>
        public string OrderIcon
        {
            get
            {
                // Every Sort value other than Ascending shows the down caret.
                return Sort == Order.Ascending ? "fa-caret-up" : "fa-caret-down";
            }
        }
    }
}
