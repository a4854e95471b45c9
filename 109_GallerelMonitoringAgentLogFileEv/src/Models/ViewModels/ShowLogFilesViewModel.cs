/*
 * Model for a paged, sortable list of log files.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels
{
    public class ShowLogFilesViewModel
    {
        /// <summary>
        /// Starts with empty Files and default Pagination so an empty result renders without null
        /// checks.
        /// </summary>
        public ShowLogFilesViewModel()
        {
            this.Pagination = new PaginationViewModel();
            this.Files = new List<ShowLogFilesRowViewModel>();
        }

        public string Name { get; set; }

        public List<ShowLogFilesRowViewModel> Files { get; set; }

        public PaginationViewModel Pagination { get; set; }

        public Order Sort { get; set; }

        /// <summary>
        /// Any Sort value other than ASC shows the descending icon.
        /// </summary>
        public string OrderIcon => this.Sort == Order.ASC ? "fa-sort-up" : "fa-sort-down";
    }
}
