/*
 * Settings root read through IOptionsMonitor, holding one list per source kind plus general
 * values. Handlers and log processors each read their own list, and every list defaults to empty,
 * so an unconfigured source kind yields no entries rather than null.
 */
namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
/// Holds configuration settings for the Gallerel Pickup Listener Service, including various source configurations and general settings.
/// </summary>
public class SettingsModel
{
    public bool Debug { get; set; }
    public int MaxBatchSize { get; set; }
    public string Environment { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string CultureInfo { get; set; } = string.Empty;
    public List<AnypointMQConfiguration> AnypointMQs { get; set; } = [];
    public List<ActiveMqConfiguration> ActiveMQs { get; set; } = [];
    public List<AMQPSourceConfiguration> AMQPs { get; set; } = [];
    /// <summary>
    /// BlobHandler keys this list by SourceConfigId with ToDictionary, so two entries sharing an id
    /// make its constructor throw; FileHandler does the same with Folders.
    /// </summary>
    public List<AzureBlobStorageSourceConfiguration> BlobContainers { get; set; } = [];
    public List<AzureEventHubSourceConfiguration> EventHubs { get; set; } = [];
    public List<FileSourceConfig> Folders { get; set; } = [];
    public List<MsmqConfiguration> MSMQs { get; set; } = [];
    public List<PostgreSQLConfiguration> PostgreSQLs { get; set; } = [];
    public List<ServiceBusQueueConfiguration> ServiceBusQueues { get; set; } = [];
    public List<SQLConfiguration> SQLServers { get; set; } = [];
}
