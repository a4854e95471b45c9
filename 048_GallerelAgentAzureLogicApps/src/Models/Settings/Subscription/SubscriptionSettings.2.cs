/*
 * Holds one Azure subscription's monitoring configuration: its id, credentials, event hubs,
 * resource groups, logging and workflow settings, with the lists defaulting to empty.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;


namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription
{
    public class SubscriptionSettings
    {
        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; } = false;
        public string SubscriptionId { get; set; } = Guid.Empty.ToString();

        /// <summary>
        /// Parses SubscriptionId on every read and throws FormatException when it isn't a GUID; the
        /// default Guid.Empty text parses fine. JsonIgnore keeps it out of serialized settings.
        /// </summary>
        [JsonIgnore]
        public Guid GetAzureId => Guid.Parse(SubscriptionId);
        public List<EventHubSettings> EventHubs { get; set; } = [];
        public List<ResourceGroupSettings> ResourceGroups { get; set; } = [];
        public LogSettings Log { get; set; } = new LogSettings() { Repetitions1stLevel = true };
        public WorkflowConfiguration Workflows { get; set; } = new WorkflowConfiguration();

        /// <summary>
        /// Connection Information for StandardWebSite LogicApps
        /// </summary>
        public string TenantId { get; set; }
        public string ClientId { get; set; }

        [Protect]
        public string ClientSecret { get; set; }   
        
    }     
}
