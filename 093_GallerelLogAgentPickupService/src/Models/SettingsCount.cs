namespace Gallerel.LogAgent.PickupService.Models
{
    /// <summary>
    /// Enabled sources of each kind in the settings file; null when the file has no list of that kind.
    /// </summary>
    public class SettingsCount
    {
        public int? ActiveMQCount { get; set; }
        public int? AnypointMQCount { get; set; }
        public int? AMQPsCount { get; set; }
        public int? BlobContainersCount { get; set; }
        public int? EventHubCount { get; set; }
        public int? FoldersCount { get; set; }
        public int? MSMQCount { get; set; }
        public int? PostgreSQLCount { get; set; }
        public int? ServiceBusQueueCount { get; set; }
        public int? SQLServerCount { get; set; }
    }
}
