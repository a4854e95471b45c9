/*
 * Page model for the notification list: a name, the rows, pagination, the sort order with its
 * icon, and the rule limits shown with the list.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.MonitoringAgent.DataPower.Models.ViewModels
{
    public class ListNotificationsViewModel
    {
        /// <summary>
        /// Both collections start out non-null, so a new model renders as an empty page without
        /// null checks.
        /// </summary>
        public ListNotificationsViewModel()
        {
            Pagination = new PaginationViewModel();
            Messages = new List<ListNotificationsRowViewModel>();
        }

        public string Name { get; set; }

        public List<ListNotificationsRowViewModel> Messages { get; set; }
        public PaginationViewModel Pagination { get; set; }
        public Order Sort { get; set; }
        public string OrderIcon
        {
            get
            {
                // Only Order.ASC gives the ascending icon; any other value shows descending.
                if (Sort == Order.ASC)
                {
                    return "fa-sort-asc";
                }
                else
                    return "fa-sort-desc";
            }
        }

        public int WarningLimit { get; set; }
        public int ErrorLimit { get; set; }
        /// <summary>
        /// The spans are kept as strings here, unlike the TimeSpan values in TimeLimit.
        /// </summary>
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
    }
}
