/*
 * Row model for a resource group list that derives CSS classes, a tooltip and a checkbox state
 * from two flags. IsMonitored drives Icon and Checked, while IsMissing drives MissingIcon, Title
 * and RowColor, so the caller can set each flag independently.
 */
namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class MonitoredResourceGroup : BaseViewModel
    {
        public bool IsMissing { get; set; }
        public bool IsMonitored { get; set; }

        public string Description { get; set; }

        public string Icon
        {
            get
            {
                if (IsMonitored)
                {
                    return "far fa-traffic-light-go";
                }
                else
                {
                    return "far fa-traffic-light-go text-danger";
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
                    return "fa-times-circle text-danger";
                }
            }
        }

        public string Title
        {
            get
            {
                if (IsMissing)
                {
                    return "This Resource Group does not exist in the Azure Subscription. Either it was removed, or the current App Registration (Client Id) has insufficient access rights";
                }
                else
                {
                    return "This Resource Groups exist and is accessible";
                }
            }
        }

        /// <summary>
        /// An existing group is highlighted green whether or not it is monitored. Only a missing
        /// group falls back to the light background.
        /// </summary>
        public string RowColor
        {
            get
            {
                if (!IsMissing)
                {
                    return "bg-success";
                }
                else
                {
                    return "bg-light";
                }
            }
        }

        /// <summary>
        /// Returns the bare HTML attribute word so the template can place it inside the checkbox
        /// tag. Unmonitored groups get an empty string and render unchecked.
        /// </summary>
        public string Checked
        {
            get
            {
                if (IsMonitored)
                {
                    return "checked";
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }

}
