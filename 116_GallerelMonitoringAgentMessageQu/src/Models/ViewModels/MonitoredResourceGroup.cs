using Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Class MonitoredResourceGroup.
    /// </summary>
    public class MonitoredResourceGroup : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is missing.
        /// </summary>
        /// <value><c>true</c> if this instance is missing; otherwise, <c>false</c>.</value>
        public bool IsMissing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is being monitored.
        /// </summary>
        /// <value><c>true</c> if this instance is monitored; otherwise, <c>false</c>.</value>
        public bool IsMonitored { get; set; }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon
        {
            get
            {
                // Unmonitored groups get the red icon.
                if (!this.IsMonitored)
                {
                    return "far fa-traffic-light-go text-danger";
                }

                return "far fa-traffic-light-go";
            }
        }

        /// <summary>
        /// Gets the missing icon.
        /// </summary>
        /// <value>The missing icon.</value>
        public string MissingIcon => this.IsMissing ? "fa-times-circle text-danger" : "fa-check";

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                // Wording assumes a missing group was either deleted or is hidden by the client's
                // permissions.
                if (!this.IsMissing)
                {
                    return "This Resource Groups exist and is accessible";
                }

                return "This Resource Group does not exist in the Azure Subscription. Either it was removed, or the current App Registration (Client Id) has insufficient access rights";
            }
        }

        /// <summary>
        /// Gets the color of the row.
        /// </summary>
        /// <value>The color of the row.</value>
        public string RowColor
        {
            get
            {
                // Missing groups get a light row, existing ones a success row, whatever the
                // monitoring state.
                if (this.IsMissing)
                {
                    return "bg-light";
                }

                return "bg-success";
            }
        }

        /// <summary>
        /// Gets the checked.
        /// </summary>
        /// <value>The checked.</value>
        public string Checked
        {
            get
            {
                // Returns the HTML attribute text so a template can emit it directly into a
                // checkbox.
                if (!this.IsMonitored)
                {
                    return string.Empty;
                }

                return "checked";
            }
        }
    }
}
