namespace Gallerel.Agent.Azure.Models.Storage;

/// <summary>
/// Represents a blob stored in Azure Blob Storage.
/// </summary>
/// <remarks>
/// This class encapsulates blob metadata and properties retrieved from Azure Blob Storage service.
/// It provides strongly-typed access to blob information including content details, temporal metadata,
/// and integrity verification data.
/// </remarks>
public class BlobResult
{
    /// <summary>
    /// Gets or sets the name of the blob.
    /// </summary>
    /// <value>
    /// The blob name, including the full path within the container if the blob is located in a nested directory structure.
    /// </value>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the name of the container that holds this blob.
    /// </summary>
    /// <value>
    /// The container name where the blob is stored within the storage account.
    /// </value>
    public required string ContainerName { get; set; }

    /// <summary>
    /// Gets or sets the name of the storage account that holds this blob.
    /// </summary>
    /// <value>
    /// The storage account name that contains the blob and container hierarchy.
    /// </value>
    public required string StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the size of the blob in bytes.
    /// </summary>
    /// <value>
    /// The total size of the blob content in bytes.
    /// </value>
    public long Size { get; set; }

    /// <summary>
    /// Gets or sets the content type of the blob.
    /// </summary>
    /// <value>
    /// The MIME content type of the blob (e.g., "text/plain", "application/json", "image/jpeg").
    /// </value>
    public string? ContentType { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the blob was created.
    /// </summary>
    /// <value>
    /// The creation date and time of the blob, or null if the creation time is not available.
    /// </value>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the blob was last modified.
    /// </summary>
    /// <value>
    /// The last modification date and time of the blob, or null if the modification time is not available.
    /// </value>
    public DateTimeOffset? LastModified { get; set; }

    /// <summary>
    /// Gets or sets the ETag for optimistic concurrency control.
    /// </summary>
    /// <value>
    /// The ETag value that can be used for conditional requests and concurrency control.
    /// </value>
    public string? ETag { get; set; }

    /// <summary>
    /// Gets or sets the blob type.
    /// </summary>
    /// <value>
    /// The type of blob (e.g., "BlockBlob", "PageBlob", "AppendBlob").
    /// </value>
    public string? BlobType { get; set; }

    /// <summary>
    /// Gets or sets the access tier of the blob.
    /// </summary>
    /// <value>
    /// The access tier of the blob (e.g., "Hot", "Cool", "Archive").
    /// </value>
    public string? AccessTier { get; set; }

    /// <summary>
    /// Gets or sets whether this is a blob snapshot.
    /// </summary>
    /// <value>
    /// <c>true</c> if this blob is a snapshot; otherwise, <c>false</c>.
    /// </value>
    public bool IsSnapshot { get; set; }

    /// <summary>
    /// Gets or sets the URI of the blob.
    /// </summary>
    /// <value>
    /// The URI of the blob.
    /// </value>
    public string? Uri { get; set; }
}
