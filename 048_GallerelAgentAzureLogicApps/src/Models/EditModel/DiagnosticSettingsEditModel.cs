/*
 * Two JSON edit models for diagnostic settings. The public one holds only an id and a name. The
 * internal one carries the diagnostics name, the Event Hub target, the resource URI, the location,
 * the Logic Apps type and a body string.
 */
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Models.EditModel
{
    public class DiagnosticSettingsEditModel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    internal class DiagnosticsSettingsEditModel
    {
        [JsonProperty(PropertyName = "diagnosticsName")]
        public string DiagnosticsName { get; set; }

        [JsonProperty(PropertyName = "eventHubAuthorizationRuleId")]
        public string EventHubAuthorizationRuleId { get; set; }

        [JsonProperty(PropertyName = "eventHubName")]
        public string EventHubName { get; set; }

        [JsonProperty(PropertyName = "resourceUri")]
        public string ResourceUri { get; set; }

        /// <summary>
        /// The JSON key is "location" but the property is LogicAppsLocation, so renaming either one
        /// means keeping the attribute in step.
        /// </summary>
        [JsonProperty(PropertyName = "location")]
        public string LogicAppsLocation { get; set; }

        [JsonProperty(PropertyName = "logicAppType")]
        public LogicAppsType LogicAppType { get; set; }

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }
    }
}
