/*
 * Model for a paged, sortable list of event rows, carrying the warning and error time span
 * thresholds.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels
{
    public class LogFileEventsDetailsViewModel
    {
        /// <summary>
        /// Pagination and Events start non-null, so a view can render an empty page without null
        /// checks.
        /// </summary>
        public LogFileEventsDetailsViewModel()
        {
            this.Pagination = new PaginationViewModel();
            this.Events = new List<LogFileEventsDetailsRowViewModel>();
        }

        public string Name { get; set; }

        public List<LogFileEventsDetailsRowViewModel> Events { get; set; }

        public PaginationViewModel Pagination { get; set; }

        public Order Sort { get; set; }

        /// <summary>
        /// Any Sort value other than ASC shows the descending icon.
        /// </summary>
        public string OrderIcon => this.Sort == Order.ASC ? "fa-sort-up" : "fa-sort-down";

        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
    }
}
