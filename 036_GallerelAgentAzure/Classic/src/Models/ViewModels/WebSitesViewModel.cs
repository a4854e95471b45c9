/*
 * Lists monitored web sites with a sort arrow and per-site display helpers. MonitoredWebSites
 * derives Icon, RowColor and State from IsStarted, and MissingIcon from IsMissing. A site can
 * therefore show as both missing and running when both flags are set.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{

    public class WebSitesViewModel : BaseViewModel
    {
        public WebSitesViewModel()
        {
            WebSites = new List<MonitoredWebSites>();
        }

        public string State { get; set; }

        public string InstrumentationKey { get; set; }

        /// <summary>
        /// Created empty in the constructor so the page renders an empty table instead of failing
        /// on null.
        /// </summary>
        public List<MonitoredWebSites> WebSites { get; set; }

        public Order Sort { get; set; }

        public string OrderIcon
        {
            get
            {
                if (Sort == Order.Descending)
                {
                    return "fa-sort-up";
                }
                else
                {
                    return "fa-sort-down";
                }
            }
        }

        public string Description { get; internal set; }
    }
    public class MonitoredWebSites
    {
        public string SiteType { get; set; }
        /// <summary>
        /// FunctionCount is nullable, so null stays distinct from a count of zero.
        /// </summary>
        public int? FunctionCount { get; set; }

        public bool IsMissing { get; set; }
        public bool IsStarted { get; set; }
        public string Icon
        {
            get
            {
                if (IsStarted)
                {
                    return "far fa-play-circle text-information";
                }
                else
                {
                    return "far fa-stop-circle";
                }
            }
        }

        public string MissingIcon
        {
            get
            {
                if (!IsMissing)
                {
                    return "fa-check";
                }
                else
                {
                    // Unlike MonitoredResourceGroup.MissingIcon, the missing case here carries no
                    // colour class.
                    return "fa-times-circle";
                }
            }
        }

        /// <summary>
        /// The colour follows IsStarted only. A stopped site is red even when it exists, and
        /// IsMissing has no effect on the row background.
        /// </summary>
        public string RowColor
        {
            get
            {
                if (IsStarted)
                {
                    return "bg-success";
                }
                else
                {

                    return "bg-danger";
                }
            }
        }

        /// <summary>
        /// Two-way label: anything not started reads "Stopped".
        /// </summary>
        public string State
        {
            get
            {
                if (IsStarted)
                {
                    return "Running";
                }
                else
                {
                    return "Stopped";
                }
            }
        }

        public string Name { get; set; }
    }
}
