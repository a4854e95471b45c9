using System.Text.Json;
using System.Text;
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.Models;
using Gallerel.Configuration;
using Gallerel.Configuration.Publishers.LogApi;
using System.IO;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Processor;
using Apache.NMS;
using Apache.NMS.AMQP;
namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
/// Lets compute a hash of the settings to be stamped in the filename(s) of processed archive files.
/// </summary>
public static class SettingsHasher
{
  /// <summary>
  /// Settings that serialize to the same compact JSON always give the same 44-character Base64 text
  /// of the 32-byte SHA-256. Renaming, reordering or adding a property changes the JSON and so the
  /// hash.
  /// </summary>
  public static string ComputeHash<T>(T value)
  {
    var json = JsonSerializer.Serialize(value, _opts);
    using var sha = System.Security.Cryptography.SHA256.Create();
    var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(json));

    return Convert.ToBase64String(bytes);
  }

  /// <summary>
  /// Keep WriteIndented false: any whitespace change in the JSON changes every hash.
  /// </summary>
  private static readonly JsonSerializerOptions _opts = new()
  {
    PropertyNameCaseInsensitive = true,
    WriteIndented = false
  };
}

public enum SourceType
{
  File,
  EventHub,
  Amqp,
  BlobContainer
}

/// <summary>
/// Type says which source the event came from; Amqp events carry AmqpMessageType, File events
/// FileInfoType, and BlobContainer events StorageBlobType.
/// </summary>
public class UnionType
{
  public long EventNumber { get; set; }
  public SourceType Type { get; set; }
  public Guid SourceConfigId { get; set; }

  public FileInfoType FileInfoType { get; set; }
  public StorageBlobType StorageBlobType { get; set; }
  public AmqpMessageType AmqpMessageType { get; set; }
}

public class AmqpMessageType
{
  public string MessageBody { get; set; }

  public string MessageId { get; set; } // Message ID for tracking

  [JsonIgnore]  // Ensures this property is excluded from JSON serialization
  public IMessage RawMessage { get; set; } // Use IMessage interface for AMQP messages

  public IMessageProducer DeadLetterProducer { get; set; } // Optional, if needed for dead-lettering
}

public class FileInfoType
{
  public string InProcessFileFullPath { get; set; }
  public FileInfo File { get; set; }
}

public class StorageBlobType
{
  public StorageBlob StorageBlob { get; set; }
  public BlobClient InProcessBlobClient { get; set; }
  public BlobContainerClient InProcessBlobContainerClient { get; set; }
  public BlobContainerClient BackoutBlobContainerClient { get; set; }
  public BlobBatchClient BatchClient { get; set; }
}

public class StorageBlob
{
  public string FullName { get; set; }
  public string Name { get; set; }
  public string Type { get; set; }
  /// <summary>
  /// Null when the listing gave no timestamp.
  /// </summary>
  public DateTimeOffset? LastModifiedDate { get; set; }
  public DateTimeOffset? CreateDate { get; set; }
  public Uri Uri { get; set; }
  public long Length { get; set; }
}

public class ServiceBusQueueConfiguration : LogSourceConfig
{
  public string ConnectionString { get; set; } = string.Empty;
  public string Queue { get; set; } = string.Empty;
}

public class SQLConfiguration : LogSourceConfig
{
  public string ConnectionString { get; set; } = string.Empty;

  /// <summary>
  /// 0 or negative value means no limit. Otherwise, specifies the maximum number of rows to process per sql command execution.
  /// </summary>
  public int MaxRowsLimit { get; set; } = 0;

  [Newtonsoft.Json.JsonIgnore]
  internal string SqlLimit
  {
    get
    {
      return $"{this.ActualMaxNumberOfRows()}";
    }
  }

  /// <summary>
  /// Always returns 1 to 10000: a MaxRowsLimit of 0 or less gives 10000, 500 gives 500, and 50000
  /// is capped at 10000.
  /// </summary>
  internal int ActualMaxNumberOfRows()
  {
    var value = 10000; // Default limit for SQL queries

    if (this.MaxRowsLimit > 0 && this.MaxRowsLimit < value)
      value = this.MaxRowsLimit;

    return value;
  }
}
