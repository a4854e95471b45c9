namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;

/// <summary>
/// Represents a file item returned by NFS (Network File System) operations.
/// </summary>
public sealed class NfsFileItem
{
    /// <summary>
    /// Gets the file or directory name (without path).
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the full path to the file or directory.
    /// </summary>
    public required string FullName { get; init; }

    /// <summary>
    /// Gets the relative path from the NFS share root.
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// Gets the file size in bytes. Zero for directories.
    /// </summary>
    public required long Size { get; init; }

    /// <summary>
    /// Gets the file creation timestamp from NFS metadata.
    /// </summary>
    public required DateTime CreateDateTime { get; init; }

    /// <summary>
    /// Gets the last modified timestamp from NFS metadata.
    /// </summary>
    public required DateTime ModifiedDateTime { get; init; }

    /// <summary>
    /// Gets whether this item is a file (non-directory).
    /// </summary>
    public required bool IsFile { get; init; }

    /// <summary>
    /// Gets whether this item is a directory.
    /// </summary>
    public required bool IsDirectory { get; init; }
}
