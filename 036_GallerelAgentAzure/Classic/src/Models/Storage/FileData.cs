namespace Gallerel.Agent.Azure.Models.Storage;

/// <summary>
/// Represents a file stored in Azure File Share.
/// </summary>
/// <remarks>
/// This class encapsulates file metadata and properties retrieved from Azure File Share service.
/// It provides strongly-typed access to file information including content details, temporal metadata,
/// and integrity verification data.
/// </remarks>
public class FileData
{
    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    /// <value>
    /// The file name, including the full path within the share if the file is located in a nested directory structure.
    /// </value>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the name of the file share that holds this file.
    /// </summary>
    /// <value>
    /// The file share name where the file is stored within the storage account.
    /// </value>
    public required string ShareName { get; set; }

    /// <summary>
    /// Gets or sets the name of the storage account that holds this file.
    /// </summary>
    /// <value>
    /// The storage account name that contains the file share and file hierarchy.
    /// </value>
    public required string StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the path of the parent directory.
    /// </summary>
    /// <value>
    /// The directory path containing this file, or null if the file is in the share root.
    /// </value>
    public string? Path { get; set; }

    /// <summary>
    /// Gets or sets the size of the file in bytes.
    /// </summary>
    /// <value>
    /// The total size of the file content in bytes.
    /// </value>
    public long Size { get; set; }

    /// <summary>
    /// Gets or sets the content type of the file.
    /// </summary>
    /// <value>
    /// The MIME content type of the file (e.g., "text/plain", "application/json", "image/jpeg").
    /// </value>
    public string? ContentType { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the file was created.
    /// </summary>
    /// <value>
    /// The creation date and time of the file, or null if the creation time is not available.
    /// </value>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the file was last modified.
    /// </summary>
    /// <value>
    /// The last modification date and time of the file, or null if the modification time is not available.
    /// </value>
    public DateTimeOffset? LastModified { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the file was last accessed.
    /// </summary>
    /// <value>
    /// The last access date and time of the file, or null if the access time is not available.
    /// </value>
    public DateTimeOffset? LastAccessTime { get; set; }

    /// <summary>
    /// Gets or sets the ETag for optimistic concurrency control.
    /// </summary>
    /// <value>
    /// The ETag value that can be used for conditional requests and concurrency control.
    /// </value>
    public string? ETag { get; set; }

    /// <summary>
    /// Gets or sets whether this is a directory.
    /// </summary>
    /// <value>
    /// <c>true</c> if this is a directory; otherwise, <c>false</c> for files.
    /// </value>
    public bool IsDirectory { get; set; }

    /// <summary>
    /// Gets or sets the URI of the file.
    /// </summary>
    /// <value>
    /// The URI of the file.
    /// </value>
    public string? Uri { get; set; }
}
