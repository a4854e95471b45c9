using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels
{
    /// <summary>
    /// Page model for the file list of one category, with an empty list and pagination created up
    /// front.
    /// </summary>
    public class ShowLogFilesViewModel : ClearModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ShowLogFilesViewModel()
        {
            this.Pagination = new PaginationViewModel();
            this.Files = new List<ShowLogFilesRowViewModel>();
        }

        /// <summary>
        /// Category Name, Part of Breadcrum
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// If searching for name, filter or regex, is Description set so it can be viewed
        /// </summary>
        public string Description { get; set; }
        public string CategoryType { get; set; }
        public List<ShowLogFilesRowViewModel> Files { get; set; }

        /// <summary>
        /// Pagination properties, used in the Breadcrum
        /// </summary>
        public PaginationViewModel Pagination { get; set; }

        /// <summary>
        /// Sort Parameter, used to calculate icon
        /// </summary>
        public Order Sort { get; set; }
        /// <summary>
        /// Icon to show in Breadcrum link
        /// </summary>
        public string OrderIcon { get { return (this.Sort == Order.ASC) ? "fa-caret-up" : "fa-caret-down"; } }

    }
}
