using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Agents.Amqp.Models;
using Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.PickupService.DataPipelines;

/// <summary>
/// Represents a union type for various log message sources and formats within the agent pipeline.
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>
{
    /// <summary>
    /// Gets or sets the log payload if the source is ActiveMQ.
    /// </summary>
    public ActiveMqMessageType? ActiveMqMessageType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is AMQP.
    /// </summary>
    public AmqpMessageType? AmqpMessageType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is the Service Bus.
    /// </summary>
    public ServiceBusQueueMessageType? ServiceBusQueueMessageType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is the Event Hubs.
    /// </summary>
    public EventHubMessageType? EventHubMessageType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is the File System.
    /// </summary>
    public FileInfoType? FileInfoType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is the PostgreSql Server.
    /// </summary>
    public PostgreSqlServerMessageType? PostgreSqlServerMessageType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is SQL Server.
    /// </summary>
    public SqlServerMessageType? SqlServerType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is Azure Storage containers.
    /// </summary>
    public BlobStorageMessageType? BlobStorageMessageType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is the Anypoint MQ.
    /// </summary>
    public AnypointMqMessageType? AnypointMqMessageType { get; set; }

    /// <summary>
    /// Gets or sets the EventNumber for the UnionType (for log queue tracking).
    /// </summary>
    public long EventNumber { get; set; }

    /// <summary>
    /// Gets or sets the callback to invoke after the pipeline has finished processing this message.
    /// </summary>
    public Action? OnProcessingComplete { get; set; }
}
