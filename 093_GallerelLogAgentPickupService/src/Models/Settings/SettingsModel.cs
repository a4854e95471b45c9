/*
 * Root settings object that groups every source configuration by kind, one list per kind, next to
 * environment, debug, version and culture values.
 */
using Gallerel;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    public class SettingsModel
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Kept as a plain string; nothing here checks that it names a valid culture.
        /// </summary>
        public string CultureInfo { get; set; }
        /// <summary>
        /// None of these lists is initialized here, so each stays null unless it is set.
        /// </summary>
        public List<AnypointMQConfiguration> AnypointMQs { get; set; }
        public List<ActiveMqConfiguration> ActiveMQs { get; set; }
        public List<AMQPConfiguration> AMQPs { get; set; }
        public List<AzureBlobStorageConfiguration> BlobContainers { get; set; }
        public List<AzureEventHubConfiguration> EventHubs { get; set; }
        public List<FolderConfiguration> Folders { get; set; }
        public List<MsmqConfiguration> MSMQs { get; set; }
        public List<PostgreSQLConfiguration> PostgreSQLs { get; set; }
        public List<ServiceBusQueueConfiguration> ServiceBusQueues { get; set; }
        public List<SQLConfiguration> SQLServers { get; set; }
    }
}
