/*
 * Holds the service settings together with one list per source kind, which the work items read by
 * casting the shared IServiceSettings to this type. Each list starts empty, and
 * ServiceApi.UpdateServiceSettingsFromModel later replaces it with the model's list, so it is null
 * whenever the model's list is null.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Service.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;

namespace Gallerel.LogAgent.PickupService.Models
{
    /// <summary>
    /// Service settings plus every configured source, as ServiceApi.UpdateServiceSettingsFromModel copies
    /// them from the settings file, and whether the agent runs in a console.
    /// </summary>
    public class ExtendedServiceSettings : ServiceSettings
    {
        /// <summary>
        /// These ten list properties are assigned whole by UpdateServiceSettingsFromModel rather
        /// than filled entry by entry.
        /// </summary>
        public List<ActiveMqConfiguration> ActiveMQs { get; set; } = new List<ActiveMqConfiguration>();
        public List<AMQPConfiguration> AMQPs { get; set; } = new List<AMQPConfiguration>();
        public List<AnypointMQConfiguration> AnypointMQs { get; set; } = new List<AnypointMQConfiguration>();
        public List<AzureBlobStorageConfiguration> BlobContainers { get; set; } = new List<AzureBlobStorageConfiguration>();
        public List<AzureEventHubConfiguration> EventHubs { get; set; } = new List<AzureEventHubConfiguration>();
        public List<FolderConfiguration> Folders { get; set; } = new List<FolderConfiguration>();
        public List<MsmqConfiguration> MSMQs { get; set; } = new List<MsmqConfiguration>();
        public List<PostgreSQLConfiguration> PostgreSQLs { get; set; } = new List<PostgreSQLConfiguration>();
        public List<ServiceBusQueueConfiguration> ServiceBusQueues { get; set; } = new List<ServiceBusQueueConfiguration>();
        public List<SQLConfiguration> SQLServers { get; set; } = new List<SQLConfiguration>();

        /// <summary>
        /// Read by the work items on each run; when it is true they also write their start, finish
        /// and error lines to the console.
        /// </summary>
        public bool IsUserInteractive { get; set; }
    }
}
