/*
 * Maps two flags on a resource group, whether it is monitored and whether it is missing, to the
 * display values for its row: icons, tooltip text, row colour and a checkbox attribute. Each
 * getter depends on one flag only.
 */
using Gallerel.Agent.MessageQueue.ViewModels.Base;

namespace Gallerel.Agent.MessageQueue.ViewModels.ServicsBus
{
    public class MonitoredResourceGroup : BaseViewModel
    {
        public string Description { get; set; }
        public bool IsMissing { get; set; }
        public bool IsMonitored { get; set; }

        public string Icon
        {
            get
            {
                // Depends only on IsMonitored: when the group is not monitored, the same icon gets
                // the text-danger class.
                if (!IsMonitored)
                {
                    return "far fa-traffic-light-go text-danger";
                }

                return "far fa-traffic-light-go";
            }
        }

        public string MissingIcon
        {
            get
            {
                // Depends only on IsMissing: a cross in danger colour when missing, a plain check
                // otherwise.
                if (IsMissing)
                {
                    return "fa-times-circle text-danger";
                }

                return "fa-check";
            }
        }

        public string Title
        {
            get
            {
                if (!IsMissing)
                {
                    return "This Resource Groups exist and is accessible";
                }
                return "This Resource Group does not exist in the Azure Subscription. Either it was removed, or the current App Registration (Client Id) has insufficient access rights";
            }
        }

        /// <summary>
        /// Depends only on IsMissing, so a group that exists is shown as bg-success whether or not
        /// it is monitored.
        /// </summary>
        public string RowColor
        {
            get
            {
                if (IsMissing)
                {
                    return "bg-light";
                }

                return "bg-success";
            }
        }

        public string Checked
        {
            get
            {
                // Returns the text "checked" for a monitored group, for use as a checkbox
                // attribute, and an empty string otherwise.
                if (!IsMonitored)
                {
                    return string.Empty;
                }

                return "checked";
            }
        }
    }
}
