using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    /// <summary>
    /// Connection settings for the Event Hub processor. Two authentication modes are selected by
    /// ClientSecretCredential.
    /// </summary>
    public class EventHubSettings
    {
        public string BlobContainerUri { get; set; }
        public bool Enabled { get; set; }

        public string WebProxy { get; set; }

        /// <summary>
        /// Event Hub namespace Shared Access Policy connectionstring.
        /// </summary>
        [Protect]
        public string EventHubConnectionString { get; set; }

        /// <summary>
        /// EventHubName = In Sender
        /// </summary>
        public string EventHubName { get; set; }

        /// <summary>
        /// Event Hub Storage Container name.
        /// </summary>
        public string StorageContainerName { get; set; }

        /// <summary>
        /// Event Hub Storage connectionstring - Shared Access Policy connectionstring.
        /// </summary>
        [Protect]
        public string StorageConnectionString { get; set; }

        /// <summary>
        /// When true, GetProcessorKey uses the fully qualified namespace and BlobContainerUri
        /// instead of the two connection strings.
        /// </summary>
        public bool ClientSecretCredential { get; set; }

        /// <summary>
        /// Event Hub fully qualified namespace (.servicebus.windows.net).
        /// </summary>
        public string EventHubFullyQualifiedNamespace { get; set; }

        /// <summary>
        /// Lowercasing makes values that differ only in case give the same key, and null values
        /// become empty segments. Each mode ignores the other mode's fields, as well as Enabled and
        /// WebProxy. Example: namespace "NS.servicebus.windows.net", hub "Orders" and a null
        /// container uri give "ns.servicebus.windows.net|orders|".
        /// </summary>
        public string GetProcessorKey()
        {
            // For ClientSecretCredential mode, use namespace|eventhub|storageUri.
            // For string-based mode, use the EH connectionstring|eventhub|storageUri.
            // Processor is created off of it.
            if (ClientSecretCredential)
            {
                return string.Join("|",
                    EventHubFullyQualifiedNamespace?.ToLowerInvariant() ?? "",
                    EventHubName?.ToLowerInvariant() ?? "",
                    BlobContainerUri?.ToLowerInvariant() ?? "");
            }

            // Connection-string mode builds four segments, including the container name, while
            // credential mode builds three.
            return string.Join("|",
                EventHubConnectionString?.ToLowerInvariant() ?? "",
                EventHubName?.ToLowerInvariant() ?? "",
                StorageConnectionString?.ToLowerInvariant() ?? "",
                StorageContainerName?.ToLowerInvariant() ?? "");
        }
    }

    /// <summary>
    /// By default only the output body is logged; input bodies and tracked properties are off.
    /// </summary>
    public class TrackingSettings
    {
        public bool LogTrackedProperties { get; set; } = false;

        public bool LogInputBody { get; set; } = false;

        public bool LogOutputBody { get; set; } = true;
    }

    public class ActionFilterSetting : TrackingSettings
    {
        public bool Enabled { get; set; } = true;

        public string Description { get; set; } = string.Empty;

        public List<LogicAppsRunsFilter> ActionFilters { get; set; } = new List<LogicAppsRunsFilter>();

        public List<LogicAppsRunsFilter> TrackedPropertiesFilters { get; set; } = new List<LogicAppsRunsFilter>();
    }

    public class LogicAppsRunsFilter
    {
        public bool Enabled { get; set; } = true;

        public string Filter { get; set; } = string.Empty;
    }
}
