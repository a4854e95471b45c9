using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Models;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.PickupService.Settings;

/// <summary>
/// Log configuration settings for the Pickup Service agent.
/// </summary>
public class Logging
{
    /// <summary>
    /// Gets or sets the interval in seconds between checks for new log entries.
    /// This value determines the polling frequency of the agent.
    /// </summary>
    public int IntervalInSeconds { get; set; } = 30;

    /// <summary>
    /// Gets or sets the log agent ID associated with the agent.
    /// </summary>
    public int LogAgentId { get; set; }

    /// <summary>
    /// Gets or sets the log pipelines configuration.
    /// </summary>
    public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; } = new();

    /// <summary>
    /// Gets or sets the list of active message queues configurations for receiving log entries.
    /// </summary>
    public List<ActiveMqConfiguration> ActiveMQs { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of AMQP brokers configurations for receiving log entries.
    /// </summary>
    public List<AMQPConfiguration> Amqps { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of Azure Service Bus queues configurations for receiving log entries.
    /// </summary>
    public List<ServiceBusQueueConfiguration> ServiceBusQueues { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of Azure Event Hubs configurations for receiving log entries.
    /// </summary>
    public List<EventHubsConfiguration> EventHubs { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of file configurations for receiving log entries from file systems.
    /// </summary>
    public List<FileConfig> Files { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of PostgreSQL servers configurations for receiving log entries.
    /// </summary>
    public List<PostgreSqlConfiguration> PostgreSqlServers { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of SQL Server configurations for receiving log entries.
    /// </summary>
    public List<SqlServerConfiguration> SqlServers { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of Azure Blob Storage containers configurations for receiving log entries.
    /// </summary>
    public List<BlobStorageConfiguration> BlobContainers { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of Anypoint MQ configurations for receiving log entries.
    /// </summary>
    public List<AnypointMqConfiguration> AnypointMQs { get; set; } = [];

    /// <summary>
    /// Gets or sets the LogApi configuration settings for external log API integration.
    /// </summary>
    public LogApi? LogApi { get; set; }
}
