using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    /// <summary>
    /// One monitored Azure subscription of the classic agent: its service principal, Event Hubs,
    /// resource groups, log and workflow settings. Error, IsUpdated and RunCount are the request
    /// work item's runtime state and stay out of the file.
    /// </summary>
    public class SubscriptionSettings : IPeasantSettings
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The Azure subscription id (a GUID as text).
        /// </summary>
        public string AzureId { get; set; }

        [JsonIgnore]
        public Guid GetAzureId => Guid.Parse(AzureId);

        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// The Azure management API; public Azure unless set.
        /// </summary>
        public string ManagementEndpoint { get; set; } = "https://management.azure.com/";

        /// <summary>
        /// The sign-in the client-credentials token is taken from; public Azure unless set.
        /// </summary>
        public string AuthorityHost { get; set; } = "https://login.microsoftonline.com/";

        public List<EventHubSettings> EventHubs { get; set; } = new List<EventHubSettings>();
        public List<ResourceGroupSettings> ResourceGroups { get; set; } = new List<ResourceGroupSettings>();
        public LogSettings Log { get; set; } = new LogSettings();
        public WorkflowConfiguration Workflows { get; set; } = new WorkflowConfiguration();

        /// <summary>
        /// The subscription's name in Azure, as the request work item last read it.
        /// </summary>
        [JsonIgnore]
        public string AzureName { get; set; }

        [JsonIgnore]
        public string Error { get; set; }

        [JsonIgnore]
        public bool IsUpdated { get; set; }

        [JsonIgnore]
        public int RunCount { get; set; }

        /// <summary>
        /// Every Event Hub has its hub, container and both connection strings set.
        /// </summary>
        [JsonIgnore]
        public bool IsValidEventHubConfiguration => EventHubs == null || EventHubs.All(eh =>
            !string.IsNullOrWhiteSpace(eh.EventHubName) && !string.IsNullOrWhiteSpace(eh.EventHubConnectionString) &&
            !string.IsNullOrWhiteSpace(eh.StorageContainerName) && !string.IsNullOrWhiteSpace(eh.StorageConnectionString));

        /// <summary>
        /// The configuration's name, or the Azure subscription id when it has none.
        /// </summary>
        public string GetNameOrDefault()
        {
            return string.IsNullOrWhiteSpace(Name) ? AzureId : Name;
        }
    }

    /// <summary>
    /// One resource group of a subscription, with its own log settings when
    /// UseResourceGroupSettings is set and FailedRun for the runs that failed.
    /// </summary>
    public class ResourceGroupSettings : LogSettingsBase
    {
        public bool Enabled { get; set; }
        public bool EnableLogging { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool UseResourceGroupSettings { get; set; }
        public LogSettingsBase FailedRun { get; set; } = new LogSettingsBase();
    }

    /// <summary>
    /// Log delivery of a subscription: the Log API address and log agent, with FailedRun for the
    /// runs that failed.
    /// </summary>
    public class LogSettings : LogSettingsBase
    {
        public bool Enabled { get; set; }
        public string LogAPI { get; set; }
        public int LogAgentId { get; set; }
        public LogSettingsBase FailedRun { get; set; } = new LogSettingsBase();
    }

    /// <summary>
    /// What of a workflow run is logged: the trigger, the actions the filters match and the
    /// repetitions, up to the given counts.
    /// </summary>
    public class LogSettingsBase
    {
        public TrackingSettings TriggerSetting { get; set; } = new TrackingSettings();
        public List<ActionFilterSetting> ActionsSettings { get; set; } = new List<ActionFilterSetting>();
        public bool Repetitions1stLevel { get; set; }
        public int MaxActionsLogEvents { get; set; } = 1000;
        public int MaxRepetitionsLogEvents { get; set; } = 1000;

        public class TrackingSettings
        {
            public bool LogInputProperties { get; set; }
            public bool LogOutputProperties { get; set; }
            public bool LogInputBody { get; set; }
            public bool LogOutputBody { get; set; }

            // the trigger switches the resource group settings page shows
            public bool LogTriggerStart { get; set; }
            public bool LogTriggerEnd { get; set; }
            public bool LogTriggerInputBody { get; set; }
            public bool LogTriggerOutputBody { get; set; }
        }

        /// <summary>
        /// The actions (by name) and tracked properties (by key) logged, as regular expressions.
        /// </summary>
        public class ActionFilterSetting : TrackingSettings
        {
            public bool Enabled { get; set; } = true;
            public string Description { get; set; }
            public List<FilterSetting> ActionFilters { get; set; } = new List<FilterSetting>();
            public List<FilterSetting> TrackedPropertiesFilters { get; set; } = new List<FilterSetting>();
        }

        public class FilterSetting
        {
            public string Filter { get; set; }
        }
    }

    /// <summary>
    /// An Event Hub the subscription's diagnostic logs arrive on, with the storage container its
    /// processor keeps checkpoints in. IsValid is set at runtime when the connection starts.
    /// </summary>
    public class EventHubSettings
    {
        public bool Enabled { get; set; }
        public string EventHubConnectionString { get; set; }
        public string EventHubName { get; set; }
        public string StorageConnectionString { get; set; }
        public string StorageContainerName { get; set; }
        public string WebProxy { get; set; }

        [JsonIgnore]
        public bool IsValid { get; set; }

        public EventHubSettings Clone()
        {
            return (EventHubSettings)MemberwiseClone();
        }
    }
}
