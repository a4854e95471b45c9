/*
 * Holds display values for one resource group row in a view, turning the IsMissing and IsMonitored
 * flags into icon classes, a row colour, a tooltip and a checkbox attribute. PropertyObject is a
 * separate plain holder of name, value, description, link and visibility fields.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.CloudHub.Model;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.Models
{
    public class MonitoredResourceGroup : ViewModels.BaseViewModel
    {
        /// <summary>
        /// The resource does not exist in the Azure Subscription
        /// </summary>
        public bool IsMissing { get; set; }

        /// <summary>
        /// Resource is monitored
        /// </summary>
        public bool IsMonitored { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Both states share the icon class; only unmonitored groups add text-danger.
        /// </summary>
        public string Icon => this.IsMonitored ? "far fa-traffic-light-go" : "far fa-traffic-light-go text-danger";
        public string MissingIcon => !this.IsMissing ? "fa-check" : "fa-times-circle text-danger";

        public string Title => this.IsMissing ? "This Resource Group does not exist in the Azure Subscription. Either it was removed, or the current App Registration (Client Id) has insufficient access rights" : "This Resource Groups exist and is accessible";

        public string RowColor => !this.IsMissing ? "bg-success" : "bg-light";
        /// <summary>
        /// Yields the literal text checked for monitored groups and an empty string otherwise, so a
        /// template can insert it directly into the input tag.
        /// </summary>
        public string Checked => this.IsMonitored ? "checked" : string.Empty;
    }


    public class PropertyObject
    {
        public string Name;
        public string Value;
        public string Description;
        public string URL;
        public bool Visible;
    }
}
