using Gallerel.Agent.Azure.Settings.Enums;

namespace Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;

/// <summary>
/// Container for Azure Storage Service monitoring data.
/// The Flow Monitor Agent service populates this with current state from Azure Storage.
/// </summary>
public class StorageMonitoringUnionType
{
    /// <summary>
    /// Defaults to an empty list, so a message without accounts updates and deletes nothing.
    /// </summary>
    public List<StorageAccountData> StorageAccounts { get; set; } = new();

    public List<QueueMonitoringData> Queues { get; set; } = new();
    public List<BlobMonitoringData> Blobs { get; set; } = new();

    public List<FileShareMonitoringData> FileShares { get; set; } = new();

    /// <summary>
    /// True when the Flow Monitor Agent service has completed its initial data collection cycle.
    /// The Gallerel Agent uses this signal to enable cleanup of deleted resources without the risk of premature cleanup.
    /// </summary>
    public bool InitialCollectionComplete { get; set; } = false;

    /// <summary>
    /// True when this message represents a resource deletion event.
    /// The Gallerel Agent will remove the specified resources from its evaluation list.
    /// </summary>
    public bool Delete { get; set; } = false;
}

/// <summary>
/// Basic properties of a Storage Account being monitored
/// </summary>
public class StorageAccountData
{
    /// <summary>
    /// When AccountName is empty the processor names the resource after DisplayName, and a missing
    /// DisplayName, AccountName, ResourceGroupName or SubscriptionDisplayName marks the account as
    /// needing attention.
    /// </summary>
    public string? DisplayName { get; set; }
    public string? AccountName { get; set; }
    public string? Description { get; set; }

    public string? ResourceGroupName { get; set; }

    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// False skips the account on updates, but deletion messages still remove it.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Any non-null value gives Attention status and overrides the three error messages below.
    /// </summary>
    public Exception? StorageException { get; set; }

    /// <summary>
    /// Checked before FileErrorMessage and QueueErrorMessage. Any non-empty message gives Alert
    /// with ErrorCode 1 and is quoted in the log text.
    /// </summary>
    public string? BlobErrorMessage { get; set; }

    public string? FileErrorMessage { get; set; }

    public string? QueueErrorMessage { get; set; }
}

/// <summary>
/// Monitoring data for an Azure Storage Queue
/// </summary>
public class QueueMonitoringData
{
    /// <summary>
    /// Being required, QueueName and StorageAccountName must be set in every object initializer.
    /// </summary>
    public required string QueueName { get; set; }
    public required string StorageAccountName { get; set; }
    public string? ResourceGroupName { get; set; }
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// Current approximate message count in the queue
    /// </summary>
    public int MessageCount { get; set; }

    /// <summary>
    /// Timestamp of the oldest message in the queue (if available)
    /// </summary>
    public DateTimeOffset? FirstMessageInsertionTime { get; set; }

    /// <summary>
    /// True if the specific queue was not found during monitoring.
    /// </summary>
    public bool IsSpecificQueueNotFound { get; set; } = false;

    public int WarningLimit { get; set; }

    public int ErrorLimit { get; set; }

    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
}

/// <summary>
/// Monitoring data for an Azure Storage Blob Container
/// </summary>
public class BlobMonitoringData
{
    /// <summary>
    /// Being required, ContainerName and StorageAccountName must be set in every object
    /// initializer.
    /// </summary>
    public required string ContainerName { get; set; }
    public required string StorageAccountName { get; set; }
    public string? ResourceGroupName { get; set; }
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// DisplayName and Description default to empty rather than null.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Current count of blobs in the container
    /// </summary>
    public int BlobCount { get; set; }

    /// <summary>
    /// Oldest timestamp from scanned blobs
    /// </summary>
    public DateTimeOffset? OldestBlobTimestamp { get; set; }

    public Exception? BlobException { get; set; }

    public List<StorageBlobInfo>? StorageBlob { get; set; }

    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }

    public TimeEvaluationType TimeEvaluationType { get; set; }

    public int CountWarningLimit { get; set; }
    public int CountErrorLimit { get; set; }
}

/// <summary>
/// Represents blob information with metadata
/// </summary>
public class StorageBlobInfo
{
    public string Name { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public long Size { get; set; }
    public DateTimeOffset? LastModifiedDate { get; set; }
    public DateTimeOffset? CreateDate { get; set; }
}

/// <summary>
/// Monitoring data for an Azure Storage File Share
/// </summary>
public class FileShareMonitoringData
{
    /// <summary>
    /// Being required, ShareName and StorageAccountName must be set in every object initializer.
    /// </summary>
    public required string ShareName { get; set; }
    public required string StorageAccountName { get; set; }
    public string? ResourceGroupName { get; set; }
    public string? SubscriptionDisplayName { get; set; }

    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Folder { get; set; } = string.Empty;

    /// <summary>
    /// Current count of files in the share
    /// </summary>
    public int FileCount { get; set; }

    /// <summary>
    /// Oldest timestamp from scanned files
    /// </summary>
    public DateTimeOffset? OldestFileTimestamp { get; set; }

    public Exception? FileException { get; set; }

    public List<StorageFileInfo>? Files { get; set; }

    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }

    public TimeEvaluationType TimeEvaluationType { get; set; }

    public int CountWarningLimit { get; set; }
    public int CountErrorLimit { get; set; }
}

/// <summary>
/// Represents file information with metadata
/// </summary>
public class StorageFileInfo
{
    public string Name { get; set; } = string.Empty;
    public DateTimeOffset? LastModifiedDate { get; set; }
    public DateTimeOffset? CreateDate { get; set; }
    public long Size { get; set; }
}
