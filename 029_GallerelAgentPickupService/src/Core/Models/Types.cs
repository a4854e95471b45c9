/*
 * Describes one picked-up event as an envelope: UnionType tags it with its SourceType, source
 * config id and event number, and offers one nullable payload property per source kind. The
 * payload types hold the message content. For queue and storage sources they also hold live client
 * objects or delegates, such as NMS producers, Azure blob clients and Service Bus completion
 * functions, that can act on the source after the event is read. Such runtime objects are not
 * plain data, and RawMessage is marked to be skipped by System.Text.Json.
 */
using Apache.NMS;

using Azure.Messaging.ServiceBus;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;

using System.Text.Json.Serialization;

namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// All payloads are null by default, and nothing in this class ties Type to which payload is
/// populated.
/// </summary>
public class UnionType
{
    public long EventNumber { get; set; } = 0;
    public SourceType Type { get; set; }
    public Guid SourceConfigId { get; set; }
    public FileInfoType? FileInfoType { get; set; }
    public StorageBlobType? StorageBlobType { get; set; }
    public AmqpMessageType? AmqpMessageType { get; set; }
    public SqlServerType? SqlServerType { get; set; }
    public ActiveMqMessageType? ActiveMqMessageType { get; set; }
    public PostgreSQLMessageType? PostgreSQLMessageType { get; set; }
    public EventHubMessageType? EventHubMessageType { get; set; }
    public ServiceBusQueueMessageType? ServiceBusQueueMessageType { get; set; }
    public AnypointMqMessageType? AnypointMqMessageType { get; set; }
    /// <summary>
    /// Null unless assigned, so any caller invoking it has to check for null first.
    /// </summary>
    public Action? OnProcessingComplete { get; set; }
}

/// <summary>
/// IsEuPanel has an internal setter, so System.Text.Json leaves it false when deserializing an
/// instance unless extra configuration is added; code in the same assembly sets it.
/// </summary>
public class AnypointMqMessageType
{
    public string? MessageId { get; set; }
    public string? LockId { get; set; }
    public string? Body { get; set; }
    public string? Dlq { get; set; }
    public string? OrganizationId { get; set; }
    public string? RegionID { get; set; }
    // True if the message was received from an Anypoint MQ region located in EU.
    public bool IsEuPanel { get; internal set; } = false;

}

public class ServiceBusQueueMessageType
{
    public string? Body { get; set; }
    public long SequenceNumber { get; set; }
    public DateTimeOffset EnqueuedTime { get; set; }

    /// <summary>
    /// Both delegates default to no-op lambdas returning Task.CompletedTask, so calling them before
    /// a real callback is assigned completes immediately instead of throwing.
    /// </summary>
    public Func<CancellationToken, Task> CompleteAsync { get; set; } = (CancellationToken _) => Task.CompletedTask;
    public Func<CancellationToken, Task> DeadLetterAsync { get; set; } = (CancellationToken _) => Task.CompletedTask;
}

public class EventHubMessageType
{
    public long SequenceNumber { get; set; } = 0;
    public DateTimeOffset EnqueuedTime { get; set; }

    public string? Body { get; set; }
    public string? PartitionId { get; set; }
    // Offset is specific to Event Hubs.Offset value indicates the position of the event in the stream.
    public long Offset { get; set; } = 0;
}

/// <summary>
/// Shared row shape for the database sources; PostgreSQLMessageType and SqlServerType add no
/// members of their own.
/// </summary>
public class DataBaseSourceType
{
    public string? ConnectionString { get; set; }
    public DateTimeOffset Created { get; set; }
    public long Id { get; set; } = 0;
    public string? LogEventJson { get; set; }
}

public class PostgreSQLMessageType : DataBaseSourceType { }

public class SqlServerType : DataBaseSourceType { }

public class AmqpMessageType
{
    public string? MessageBody { get; set; }
    public string? MessageId { get; set; }

    // Keep the runtime message but hide it from System.Text.Json deserialization/serialization
    [JsonIgnore]
    public IMessage? RawMessage { get; set; }

    public IMessageProducer? DeadLetterProducer { get; set; }
}

public class FileInfoType
{
    public string? InProcessFileFullPath { get; set; }
    public FileInfo? File { get; set; }
}

/// <summary>
/// Groups the blob's metadata with four Azure client objects, all nullable and null until assigned.
/// </summary>
public class StorageBlobType { public StorageBlob? StorageBlob { get; set; } public BlobClient? InProcessBlobClient { get; set; } public BlobContainerClient? InProcessBlobContainerClient { get; set; } public BlobContainerClient? BackoutBlobContainerClient { get; set; } public BlobBatchClient? BatchClient { get; set; } }

public class ActiveMqMessageType
{
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// Body is a non-null string defaulting to empty, while the NMS text message and the
    /// dead-letter producer may be null.
    /// </summary>
    public ITextMessage? Raw { get; set; }
    public IMessageProducer? DeadLetterProducer { get; set; }
}


public class StorageBlob
{
    public string? FullName { get; set; }
    public string? Name { get; set; }
    public string? Type { get; set; }
    public DateTimeOffset? LastModifiedDate { get; set; }
    public DateTimeOffset? CreateDate { get; set; }
    public Uri? Uri { get; set; }
    /// <summary>
    /// Unlike the dates and Uri, Length is not nullable and reads 0 when never set.
    /// </summary>
    public long Length { get; set; }
}
