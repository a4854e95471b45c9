/*
 * Header and run list for one web job history page. Rows starts empty, and OrderIcon turns the
 * sort direction into a caret class. Local and UTC strings are kept side by side for the last
 * run's start and end.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class WebJobHistoryViewModel : BaseViewModel
    {
        public WebJobHistoryViewModel()
        {
            Rows = new List<WebJobHistoryRowViewModel>();
        }

        public List<WebJobHistoryRowViewModel> Rows { get; set; }

        public Order Sort { get; set; }
        /// <summary>
        /// Uses caret icons with the opposite mapping to the fa-sort models: Descending points down
        /// here, and every other value points up.
        /// </summary>
        public string OrderIcon
        {
            get
            {
                if (Sort == Order.Descending)
                {
                    return "fa-caret-down";
                }
                else
                {
                    return "fa-caret-up";
                }
            }
        }

        public string Title { get; set; }
        public string Command { get; set; }
        public string Category { get; set; }
        public string State { get; set; }

        public string LinkToWebJob { get; set; }
        public string LastRunStartDateTime { get; set; }
        public string LastRunEndTime { get; set; }
        public string Duration { get; set; }

        public string LastRunStartDateTimeUTC { get; set; }
        public string LastRunEndTimeUTC { get; set; }

    }
}
