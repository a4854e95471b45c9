/*
 * Holds the settings for one Event Hubs log source on top of the common LogSourceConfig fields.
 * These cover the hub, its namespace and consumer group, a proxy, the storage account and
 * container, and two app registrations. Every string defaults to empty and each registration to a
 * new object, so these properties start out non-null.
 */
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models
{
    public class EventHubsConfiguration : LogSourceConfig
    {
        /// <summary>
        /// [Protect] marks the connection string and the storage key, the two secret values here,
        /// for the settings protection library.
        /// </summary>
        [Protect]
        public string EventHubConnectionString { get; set; } = string.Empty;
        [Protect]
        public string StorageAccountKey { get; set; } = string.Empty;
        public string WebProxy { get; set; } = string.Empty;
        public string EventHubName { get; set; } = string.Empty;
        public string StorageContainerName { get; set; } = string.Empty;
        public string StorageAccountName { get; set; } = string.Empty;
        /// <summary>
        /// Kept apart from StorageAppRegistration, so the hub and the storage account can each
        /// carry their own registration.
        /// </summary>
        public AppRegistrationConfiguration AppRegistration { get; set; } = new AppRegistrationConfiguration();
        public string BlobContainerUri { get; set; } = string.Empty;
        public string EventHubFullyQualifiedNamespace { get; set; } = string.Empty;
        public string ConsumerGroup { get; set; } = string.Empty;
        public bool EnableAmqpLinkRedirect { get; set; }
        public AppRegistrationConfiguration StorageAppRegistration { get; set; } = new AppRegistrationConfiguration();
    }
}
