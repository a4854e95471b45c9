using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.ViewModels
{
    /// <summary>
    /// List/Filter Messages result View Model
    /// </summary>
    public class ListMessagesViewModel
    {
        /// <summary>
        /// List Messages View Model Constructor
        /// </summary>
        public ListMessagesViewModel()
        {
            // Both are created here so templates can read Pagination and Messages without null
            // checks, even for an empty queue.
            this.Pagination = new PaginationViewModel();
            this.Messages = new List<ListMessagesRowViewModel>();
        }

        /// <summary>
        /// GetInhibited
        /// </summary>
        public bool GetInhibited { get; set; }

        /// <summary>
        /// Name (of Queue/Topic etc)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Category Name
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Tab Name
        /// </summary>
        public string Tab { get; set; }

        /// <summary>
        /// Message Rows
        /// </summary>
        public List<ListMessagesRowViewModel> Messages { get; set; }

        /// <summary>
        /// Pagination
        /// </summary>
        public PaginationViewModel Pagination { get; set; }

        /// <summary>
        /// Sort
        /// </summary>
        public Order Sort { get; set; }

        /// <summary>
        /// Sort order CSS Icon
        /// </summary>
        public string OrderIcon => this.Sort == Order.ASC ? "fa-sort-up" : "fa-sort-down";

        /// <summary>
        /// Used Warning Limit for Quota
        /// </summary>
        public int WarningLimit { get; set; }

        /// <summary>
        /// Used Error Limit for Quota
        /// </summary>
        public int ErrorLimit { get; set; }

        /// <summary>
        /// Used Warning Limit for Time
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Used Error Limit for Time
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Application Name
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Queue Manager Full Server Name
        /// </summary>
        public string Server { get; internal set; }
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; internal set; }
        /// <summary>
        /// Queue Manager name
        /// </summary>
        public string Manager { get; internal set; }
    }
}
